using System;
using UnityEngine;
using Xunit;

// The tests share the engine stand-in's static scene, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each test starts from an empty scene, as a fresh level load would.</summary>
public abstract class SceneTest : IDisposable
{
    protected SceneTest() { PlayerLoop.Clear(); }
    public void Dispose() { PlayerLoop.Clear(); }

    protected static GameObject Make(string name, string layer = "Default", Transform parent = null)
    {
        GameObject go = new GameObject(name);
        go.layer = LayerMask.NameToLayer(layer);
        go.transform.parent = parent;
        return go;
    }
}
