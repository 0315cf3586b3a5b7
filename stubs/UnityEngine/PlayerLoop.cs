// Stand-in for the engine (Unity is not rebuilt): the player loop that the host runs, and Time.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        static readonly System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
        public static float time { get; internal set; }
        public static float fixedDeltaTime = 0.02f;
        public static float deltaTime { get { return fixedDeltaTime; } }
        public static float timeScale = 1f;
        public static float realtimeSinceStartup { get { return (float)clock.Elapsed.TotalSeconds; } }
    }

    /// <summary>
    /// The host's side of the engine: it runs frames of the scene. A frame: Start for new behaviours,
    /// FixedUpdate, the physics step, Update, due invokes and coroutines, LateUpdate, then visibility.
    /// </summary>
    public static class PlayerLoop
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<KeyValuePair<float, Action>> invokes = new List<KeyValuePair<float, Action>>();
        static int frames;

        /// <summary>Runs the frames of that many seconds of game time.</summary>
        public static void Run(float seconds)
        {
            for (int n = (int)Math.Round(seconds / Time.fixedDeltaTime); n > 0; n--) Frame();
        }

        public static void Frame()
        {
            frames++;
            Time.time = frames * Time.fixedDeltaTime;
            foreach (MonoBehaviour b in Behaviours().Where(b => !b.started).ToList())
            {
                b.started = true;
                b.Call("Start");
            }
            Each("FixedUpdate");
            Physics.Step();
            Each("Update");
            const float due = 1e-4f;
            foreach (KeyValuePair<float, Action> i in invokes.Where(i => i.Key <= Time.time + due).ToList())
            {
                invokes.Remove(i);
                i.Value();
            }
            foreach (Coroutine c in coroutines.ToList())
            {
                if (!coroutines.Contains(c) || c.resumeAt > Time.time + due) continue;
                if (c.owner.destroyed || !c.Step()) coroutines.Remove(c);
            }
            Each("LateUpdate");
            Camera.UpdateVisibility();
        }

        /// <summary>Empties the scene and restarts game time, for tests.</summary>
        public static void Clear()
        {
            foreach (GameObject g in objects.ToList()) Object.Destroy(g);
            objects.Clear();
            coroutines.Clear();
            invokes.Clear();
            Physics.contacts.Clear();
            frames = 0;
            Time.time = 0f;
        }

        internal static IEnumerable<T> Live<T>() where T : Component
        {
            return objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToList();
        }

        static IEnumerable<MonoBehaviour> Behaviours() { return Live<MonoBehaviour>().Where(b => b.enabled); }

        static void Each(string message)
        {
            foreach (MonoBehaviour b in Behaviours())
                if (b.started && !b.destroyed && b.gameObject.activeInHierarchy) b.Call(message);
        }
    }
}
