/*
 * Does the same pooled spawn-and-fade as CloudRT for a background cloud placeholder and draws from
 * the same Clouds pool. It counts into its own static cloudsCount, which CloudLOD compares with
 * backClouds to tune the background layers. Visibility starts the spawn and fade-in, and
 * invisibility starts a delayed fade-out that ends in a despawn. A fade-in on a cloud that becomes
 * visible again cancels a pending fade-out.
 */
using UnityEngine;
using System.Collections;
using System;

[AddComponentMenu("CloudMenu/Cloud_BHack")]
public class CloudRT_Back : MonoBehaviour
{
    private Transform cloud;
    private Vector3 pos;
    private Quaternion rot;
    private Transform lTransform;
    private bool isActive;
    private bool isFadingIn;
    private bool isFadingOut;
    private string thisName = string.Empty;
    private Material cloudMat;
    private float transpValue;
    private int shadPropID;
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
            StartCoroutine(FadeIn());
        }
        else
        {
            cloudsCount++;
            // The prefab is looked up by this object's name and placed at the pose captured in
            // Start.
            cloud = PathologicalGames.PoolManager.Pools["Clouds"].Spawn(thisName, pos, rot);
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
        // step counts the remaining 0.05 increments to full opacity, 20 from 0 and 10 from 0.5,
        // after which the value is pinned at 1.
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
        // timer delays the fade by 40 ticks of 0.05 s, about 2 s, so a cloud hidden only briefly
        // stays spawned. step adds the fade ticks, 60 in all from a value of 1.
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
