/*
 * Sets per-layer cull distances on the attached camera and adjusts them at run time to steer how
 * many clouds are shown. Start gives every layer 600 and shorter values to the named layers. It
 * then starts two coroutines: one posts the CloudRT and CloudRT_Back counts to a label each
 * second, and the other tunes the cloud distances every 0.04 s.
 */
using UnityEngine;
using System.Collections;

public class CloudLOD : MonoBehaviour 
{
    public UILabel statLabel;
	private float[] layerDistances;
	private int cloudsLayer;
	private int islandLayer;
    private int backLayer;
    private int cloudsMarkLayer;
    private int backMarkLayer;

    public static int mainClouds;
    public static int backClouds;

	// Use this for initialization
	void Start () 
	{
        cloudsLayer = LayerMask.NameToLayer("clouds");
        cloudsMarkLayer = LayerMask.NameToLayer("cloudsMark");

        backLayer = LayerMask.NameToLayer("bClouds");
        backMarkLayer = LayerMask.NameToLayer("bCloudsMark");

        islandLayer = LayerMask.NameToLayer("ground");
		
		layerDistances = new float[32];
		for(int i = 0; i < 32; i++)
		{
			layerDistances[i] = 600.0f;
		}
        // Every named layer must exist, because NameToLayer returns -1 for an unknown name and
        // indexing the array with it would fail.
        layerDistances[cloudsLayer] = 200.0f;
        layerDistances[cloudsMarkLayer] = 100.0f;
        layerDistances[backLayer] = 300;
        layerDistances[backMarkLayer] = 200;
		layerDistances[islandLayer] = 400.0f;
        layerDistances[LayerMask.NameToLayer("plants")] = 200.0f;

        camera.layerCullDistances = layerDistances;

        StartCoroutine(PrintDebug());
        StartCoroutine(ProcessDistances());
	}
	
	// Update is called once per frame
	void LateUpdate () 
	{
        // Reassigned each frame so the coroutine's in-place edits to the array reach the camera.
        camera.layerCullDistances = layerDistances;
	}

    IEnumerator PrintDebug()
    {
        while (true)
        {
            var totalClouds = CloudRT.cloudsCount +CloudRT_Back.cloudsCount;
            statLabel.text = "Clouds: "+totalClouds+"\n"+CloudRT.cloudsCount+"/"+CloudRT_Back.cloudsCount;
            yield return new WaitForSeconds(1.0f);
        }
    }

    IEnumerator ProcessDistances() 
    {
        while (true)
        {

            // With mainClouds 30, a count of 33 pulls the mark distance in by 4, a count of 24
            // pushes it out by 4, and a count from 25 to 30 leaves it alone, a five-cloud band
            // where nothing changes.
            if(CloudRT.cloudsCount>mainClouds) //reduce clouds
            {
                layerDistances[cloudsMarkLayer] -=4;
            }
            else if (CloudRT.cloudsCount<mainClouds-5)//add clouds
            {
                layerDistances[cloudsMarkLayer] +=4;
            }

            //clamp distances
            layerDistances[cloudsMarkLayer]=Mathf.Clamp(layerDistances[cloudsMarkLayer],0,2000);
            // The cloud layer always reaches 200 beyond its mark layer, so it stays within 200 to
            // 2200.
            layerDistances[cloudsLayer]=layerDistances[cloudsMarkLayer]+200;


            if(CloudRT_Back.cloudsCount>backClouds) //reduce clouds
            {
                layerDistances[backMarkLayer] -=4;
            }
            else if (CloudRT_Back.cloudsCount<backClouds-5)//add clouds
            {
                layerDistances[backMarkLayer] +=4;
            }

            //clamp distances
            layerDistances[backMarkLayer]=Mathf.Clamp(layerDistances[backMarkLayer],0,2000);
            layerDistances[backLayer]=layerDistances[backMarkLayer]+200;


            yield return new WaitForSeconds(0.04f);
        }
    }
}
