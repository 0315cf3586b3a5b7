// Stand-in for the engine (Unity is not rebuilt): the device (input, platform, prefs) as state
// that the host sets, the project's layer settings and its Resources folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
    public static class Input
    {
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        static readonly HashSet<string> buttons = new HashSet<string>();
        public static Vector3 mousePosition;

        public static float GetAxis(string axisName) { float v; axes.TryGetValue(axisName, out v); return v; }
        public static bool GetButton(string buttonName) { return buttons.Contains(buttonName); }
        public static bool GetMouseButton(int button) { return buttons.Contains("mouse " + button); }

        /// <summary>The host's side: sets an axis of the device.</summary>
        public static void SetAxis(string axisName, float value) { axes[axisName] = value; }
        /// <summary>The host's side: holds or releases a button ("Jump", or "mouse 0" for the first mouse button).</summary>
        public static void SetButton(string buttonName, bool held)
        {
            if (held) buttons.Add(buttonName); else buttons.Remove(buttonName);
        }
    }

    public enum RuntimePlatform { OSXPlayer = 1, WindowsPlayer = 2, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }

    public static class Application
    {
        /// <summary>A desktop player unless the host sets another.</summary>
        public static RuntimePlatform platform = RuntimePlatform.LinuxPlayer;
    }

    public static class Debug
    {
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
    }

    public static class PlayerPrefs
    {
        static readonly Dictionary<string, int> ints = new Dictionary<string, int>();
        public static int GetInt(string key, int defaultValue) { int v; return ints.TryGetValue(key, out v) ? v : defaultValue; }
        public static void SetInt(string key, int value) { ints[key] = value; }
    }

    public static class LayerMask
    {
        static string[] layers;

        /// <summary>The layer's index in the project's layer settings (ProjectSettings/TagManager.asset), or -1.</summary>
        public static int NameToLayer(string layerName)
        {
            if (layers == null)
            {
                string[] lines = File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "ProjectSettings", "TagManager.asset"));
                layers = lines.SkipWhile(l => l.Trim() != "layers:").Skip(1).TakeWhile(l => l.TrimStart().StartsWith("-"))
                    .Select(l => l.Trim().Substring(1).Trim()).ToArray();
            }
            return layerName.Length > 0 ? Array.IndexOf(layers, layerName) : -1;
        }
    }

    /// <summary>
    /// Loads from the project's Resources folder: a .bytes file as a TextAsset, a .png as a Texture2D,
    /// a .prefab (JSON: name, components, children) as a GameObject outside the scene.
    /// </summary>
    public static class Resources
    {
        static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

        public static T Load<T>(string path) where T : Object { return Load(path) as T; }

        public static Object Load(string path)
        {
            Object asset;
            if (loaded.TryGetValue(path, out asset)) return asset;
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", path);
            if (File.Exists(file + ".bytes")) asset = new TextAsset { bytes = File.ReadAllBytes(file + ".bytes") };
            else if (File.Exists(file + ".png"))
            {
                Texture2D tex = new Texture2D(2, 2);
                tex.LoadImage(File.ReadAllBytes(file + ".png"));
                asset = tex;
            }
            else if (File.Exists(file + ".prefab")) asset = Prefab(JsonDocument.Parse(File.ReadAllText(file + ".prefab")).RootElement, null);
            if (asset != null) asset.name = Path.GetFileName(path);
            return loaded[path] = asset;
        }

        static GameObject Prefab(JsonElement e, Transform parent)
        {
            GameObject go = new GameObject(e.GetProperty("name").GetString(), true);
            JsonElement list;
            if (e.TryGetProperty("components", out list))
                foreach (JsonElement c in list.EnumerateArray()) go.AddComponent(c.GetString());
            if (e.TryGetProperty("children", out list))
                foreach (JsonElement c in list.EnumerateArray()) Prefab(c, go.transform);
            go.transform.parent = parent;
            return go;
        }
    }
}
