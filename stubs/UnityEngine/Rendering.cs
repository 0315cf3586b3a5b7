// Stand-in for the engine (Unity is not rebuilt): nothing is drawn. Renderers, materials, textures
// and particles keep what they are told; cameras project points and decide what each renderer sees.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Shader
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        public static int PropertyToID(string name)
        {
            int id;
            if (!ids.TryGetValue(name, out id)) ids[name] = id = ids.Count + 1;
            return id;
        }
    }

    public class Material : Object
    {
        readonly Dictionary<int, Vector4> properties = new Dictionary<int, Vector4>();
        public Texture mainTexture;
        public Material() { }
        public Material(Material source)
        {
            name = source.name;
            mainTexture = source.mainTexture;
            properties = new Dictionary<int, Vector4>(source.properties);
        }
        public void SetFloat(int id, float value) { properties[id] = new Vector4(value, 0, 0, 0); }
        public void SetFloat(string name, float value) { SetFloat(Shader.PropertyToID(name), value); }
        public float GetFloat(string name) { return GetVector(name).x; }
        public void SetVector(int id, Vector4 value) { properties[id] = value; }
        public Vector4 GetVector(string name)
        {
            Vector4 v;
            properties.TryGetValue(Shader.PropertyToID(name), out v);
            return v;
        }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material sharedMaterial;
        bool ownMaterial;
        public bool isVisible { get; internal set; }

        /// <summary>The renderer's own copy of its shared material, made on first use.</summary>
        public Material material
        {
            get
            {
                if (!ownMaterial) { sharedMaterial = sharedMaterial != null ? new Material(sharedMaterial) : new Material(); ownMaterial = true; }
                return sharedMaterial;
            }
        }
    }

    public class LineRenderer : Renderer
    {
        readonly Dictionary<int, Vector3> positions = new Dictionary<int, Vector3>();
        public void SetPosition(int index, Vector3 position) { positions[index] = position; }
        public Vector3 GetPosition(int index) { Vector3 p; positions.TryGetValue(index, out p); return p; }
    }

    public class TrailRenderer : Renderer
    {
        public float startWidth;
        public float endWidth;
    }

    public class ParticleSystem : Component
    {
        public float emissionRate;
        public Color startColor;
        public bool enableEmission = true;
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        Color[] pixels;
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }

        /// <summary>Decodes a PNG into this texture, resizing it to the image; row 0 is the bottom.</summary>
        public bool LoadImage(byte[] data)
        {
            StbImageSharp.ImageResult img = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            width = img.Width;
            height = img.Height;
            pixels = new Color[width * height];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    int i = ((height - 1 - y) * width + x) * 4;
                    pixels[y * width + x] = new Color(img.Data[i] / 255f, img.Data[i + 1] / 255f, img.Data[i + 2] / 255f, img.Data[i + 3] / 255f);
                }
            return true;
        }

        public Color GetPixel(int x, int y)
        {
            return pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)];
        }
    }

    public class TextAsset : Object
    {
        public byte[] bytes { get; internal set; }
    }

    public static class Screen
    {
        public static int width { get; private set; }
        public static int height { get; private set; }
        static Screen() { SetResolution(1280, 720, false); }
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
        }
    }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public float farClipPlane = 1000f;
        float[] cullDistances = new float[32];

        /// <summary>Per-layer cull distances; both get and set copy the array, as the engine does.</summary>
        public float[] layerCullDistances
        {
            get { return (float[])cullDistances.Clone(); }
            set { cullDistances = (float[])value.Clone(); }
        }

        /// <summary>Pixels from the bottom left of the screen; z is the depth in front of the camera.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 p = transform.InverseTransformPoint(position);
            float tan = Mathf.Sin(fieldOfView * 0.5f * Mathf.Deg2Rad) / Mathf.Cos(fieldOfView * 0.5f * Mathf.Deg2Rad);
            float aspect = (float)Screen.width / Screen.height;
            return new Vector3((p.x / (p.z * tan * aspect) + 1f) * 0.5f * Screen.width, (p.y / (p.z * tan) + 1f) * 0.5f * Screen.height, p.z);
        }

        bool Sees(Renderer r)
        {
            Vector3 s = WorldToScreenPoint(r.transform.position);
            int layer = r.gameObject.layer;
            float far = cullDistances[layer] > 0f ? cullDistances[layer] : farClipPlane;
            return s.z > 0f && s.z <= far && s.x >= 0f && s.x <= Screen.width && s.y >= 0f && s.y <= Screen.height;
        }

        /// <summary>Sends OnBecameVisible / OnBecameInvisible where a renderer's visibility changed.</summary>
        internal static void UpdateVisibility()
        {
            List<Camera> cameras = PlayerLoop.Live<Camera>().Where(c => c.enabled).ToList();
            foreach (Renderer r in PlayerLoop.objects.SelectMany(g => g.components.OfType<Renderer>()).ToList())
            {
                bool seen = r.enabled && r.gameObject.activeInHierarchy && cameras.Any(c => c.Sees(r));
                if (seen == r.isVisible) continue;
                r.isVisible = seen;
                r.gameObject.SendMessage(seen ? "OnBecameVisible" : "OnBecameInvisible");
            }
        }
    }
}
