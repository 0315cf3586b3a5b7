using System;
using UnityEngine;
using Xunit;

// The tests share the engine stand-in's static scene, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each test starts from an empty scene, as a fresh level load would.</summary>
public abstract class SceneTest : IDisposable
{
    protected SceneTest() { PlayerLoop.Clear(); }

    // The device and the scripts' static state go back to a fresh start.
    public void Dispose()
    {
        PlayerLoop.Clear();
        Input.SetAxis("Horizontal", 0f);
        Input.SetAxis("Vertical", 0f);
        Input.SetButton("Jump", false);
        Input.SetButton("mouse 0", false);
        Application.platform = RuntimePlatform.LinuxPlayer;
        Aerodynamics.forbidRun = 0f;
        Aerodynamics.makeAngry = false;
        Aerodynamics.rotationProcess = false;
    }

    protected static GameObject Make(string name, string layer = "Default", Transform parent = null)
    {
        GameObject go = new GameObject(name);
        go.layer = LayerMask.NameToLayer(layer);
        go.transform.parent = parent;
        return go;
    }

    protected static AudioClip[] Clips(int count)
    {
        AudioClip[] clips = new AudioClip[count];
        for (int i = 0; i < count; i++) clips[i] = AudioClip.Create("clip" + i, 44100, 1, 44100, false);
        return clips;
    }
}
