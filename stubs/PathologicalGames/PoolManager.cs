// Stand-in for the object-pool asset the scripts were written with (PathologicalGames' PoolManager):
// named pools of prefab instances that are deactivated on despawn and reused on the next spawn.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PathologicalGames
{
    public static class PoolManager
    {
        /// <summary>The pools by name; an unknown name fails as a missing key.</summary>
        public static readonly Dictionary<string, SpawnPool> Pools = new Dictionary<string, SpawnPool>();
    }

    /// <summary>A pool the scene sets up with its name and prefabs; it registers itself when it wakes.</summary>
    public class SpawnPool : MonoBehaviour
    {
        public string poolName;
        public List<Transform> prefabs = new List<Transform>();
        readonly Dictionary<Transform, Transform> prefabOf = new Dictionary<Transform, Transform>();
        readonly List<Transform> despawned = new List<Transform>();

        void Awake()
        {
            PoolManager.Pools[poolName] = this;
        }

        /// <summary>A despawned instance of the named prefab if there is one, else a new one; placed, activated and sent OnSpawned.</summary>
        public Transform Spawn(string prefabName, Vector3 pos, Quaternion rot)
        {
            Transform prefab = prefabs.FirstOrDefault(p => p.name == prefabName);
            if (prefab == null) throw new KeyNotFoundException(prefabName);
            Transform inst = despawned.FirstOrDefault(t => prefabOf[t] == prefab);
            if (inst != null) despawned.Remove(inst);
            else
            {
                inst = (Transform)Instantiate(prefab);
                prefabOf[inst] = prefab;
            }
            inst.position = pos;
            inst.rotation = rot;
            inst.gameObject.SetActive(true);
            inst.gameObject.SendMessage("OnSpawned");
            return inst;
        }

        public void Despawn(Transform instance)
        {
            instance.gameObject.SetActive(false);
            despawned.Add(instance);
        }
    }
}
