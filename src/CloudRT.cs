/*
 * Turns a placeholder object into a pooled cloud while its renderer is visible. On becoming
 * visible it spawns a copy named after itself from the Clouds pool at its starting pose and fades
 * the shader value _trp up. On becoming invisible it holds, then fades down and despawns. The
 * static cloudsCount counts spawned clouds and is read by CloudLOD, and the fade flags let a new
 * fade stop the other one's loop.
 */
using UnityEngine;
using System.Collections;
using System;

[AddComponentMenu("CloudMenu/Cloud")]
public class CloudRT : MonoBehaviour
{
    private Transform cloud;
    private Vector3 pos;
    private Quaternion rot;
    private Transform lTransform;
    private bool isActive;
    private bool isFadingIn;
    private bool isFadingOut;

    private Material cloudMat;

    private float transpValue;
    private int shadPropID;
    private string thisName = string.Empty;
    public static int cloudsCount = 0;

	// Use this for initialization
	void Start () 
	{
        shadPropID = Shader.PropertyToID("_trp");
        lTransform = transform;
        thisName = lTransform.name;
        pos = lTransform.position;
        rot = lTransform.rotation;
        isActive = false;
        isFadingOut = false;
        isFadingIn = false;

        transpValue = 0;
        cloudsCount = 0;
	}

    void OnBecameVisible()
    {
        if (isActive)
        {
            // The cloud is already spawned and may be fading out; this clears isFadingOut, so
            // FadeOut exits without despawning and the fade resumes from the current value.
            StartCoroutine(FadeIn());
        }
        else
        {
            cloudsCount++;
            cloud = PathologicalGames.PoolManager.Pools["Clouds"].Spawn(thisName, pos, rot);
            // renderer.material gives this cloud its own material instance, so its fade does not
            // change other clouds.
            cloudMat = cloud.renderer.material;

            transpValue = 0f;
            cloudMat.SetFloat(shadPropID, transpValue);
            StartCoroutine(FadeIn());
            isActive = true;
        }
    }

    void OnBecameInvisible()
    {
        try
        {
            if (isActive)
            {
                StartCoroutine(FadeOut());
            }
        }
        catch (Exception)
        {
        }
    }
	
    IEnumerator FadeIn()
    {
        isFadingOut = false;
        isFadingIn = true;
        // From 0, step is 20, giving about 1 s of 0.05 increments; from 0.5, it is 10.
        var step = (int)(20f - transpValue * 20f);
        while (isFadingIn)
        {
            transpValue += 0.05f;
            cloudMat.SetFloat(shadPropID, transpValue);
            if (step <= 0)
            {
                isFadingIn = false;
                transpValue = 1f;
                cloudMat.SetFloat(shadPropID, transpValue);
                yield break;
            }
            step--;
            yield return new WaitForSeconds(0.05f);
        }
    }

    IEnumerator FadeOut()
    {
        isFadingIn = false;
        isFadingOut = true;
        var timer = 40;
        // At full opacity step is 60: 40 ticks of holding, then the decrements, about 3 s in all
        // before the despawn.
        var step = (int)(transpValue * 20f) + timer;
        while (isFadingOut)
        {
            if (timer > 0)
            {
                timer--;
            }
            else
            {
                transpValue -= 0.05f;
                cloudMat.SetFloat(shadPropID, transpValue);
            }
            if (step <= 0)
            {
                isFadingOut = false;
                transpValue = 0f;
                cloudMat.SetFloat(shadPropID, transpValue);
                isActive = false;
                PathologicalGames.PoolManager.Pools["Clouds"].Despawn(cloud);
                cloudsCount--;
                yield break;
            }
            step--;
            yield return new WaitForSeconds(0.05f);
        }
    }
}
