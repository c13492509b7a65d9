// Stand-in for the Unity engine (not the engine): rendering state only (renderers, materials, lights, settings, screen).
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Renderer : Component
    {
        static readonly Material defaultMaterial = new Material((Shader)null) { name = "Default-Material" };
        bool instanced;

        public bool enabled { get; set; } = true;
        public Material[] sharedMaterials { get; set; } = { defaultMaterial };
        public int lightmapIndex { get; set; } = -1;
        public bool receiveShadows { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;

        // A unit box around the transform, scaled by lossyScale.
        public Bounds bounds => new Bounds(transform.position, transform.lossyScale);

        // The first read copies the shared materials into this renderer's own instances.
        public Material[] materials
        {
            get
            {
                if (!instanced)
                {
                    instanced = true;
                    sharedMaterials = System.Array.ConvertAll(sharedMaterials, m => m != null ? new Material(m) : null);
                }
                return (Material[])sharedMaterials.Clone();
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public class Shader : Object
    {
        /// <summary>
        /// Every name gives a new shader, unlike Unity, which returns null for a shader it cannot
        /// find.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        readonly Dictionary<string, Color> colors;

        public Material(Shader shader) => colors = new Dictionary<string, Color>();

        public Material(Material source)
        {
            name = source.name + " (Instance)";
            colors = new Dictionary<string, Color>(source.colors);
        }

        public Color color
        {
            get => colors.TryGetValue("_Color", out Color c) ? c : Color.white;
            set => colors["_Color"] = value;
        }

        public void SetColor(string name, Color value) => colors[name] = value;
        /// <summary>
        /// The keyword is dropped, unlike Unity, which turns it on for the material's shader.
        /// </summary>
        public void EnableKeyword(string keyword) { }
    }

    public enum LightType { Directional, Point }

    public class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public int cullingMask { get; set; } = -1;
    }

    public static class RenderSettings
    {
        public static float ambientIntensity { get; set; } = 1f;
        public static Color ambientLight { get; set; }
        public static bool fog { get; set; }
        public static Material skybox { get; set; }
    }

    public enum ShadowQuality { Disable, All }

    public static class QualitySettings
    {
        static int level = 1;

        public static string[] names { get; } = { "Low", "Medium", "High" };
        public static ShadowQuality shadows { get; set; } = ShadowQuality.All;
        public static int GetQualityLevel() => level;
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) => level = index;
    }

    public class LightmapData { }

    public static class LightmapSettings
    {
        public static LightmapData[] lightmaps { get; set; } = new LightmapData[0];
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static bool fullScreen { get; set; } = true;
        public static Resolution currentResolution => new Resolution { width = width, height = height };

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
        }
    }

    public enum CursorLockMode { None, Locked }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
    }

    public enum TextureFormat { RGBA32 }
    public enum FilterMode { Bilinear }
    public enum TextureWrapMode { Clamp }

    // No pixels are kept: nothing is drawn.
    public class Texture2D : Object
    {
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }

        public static Texture2D whiteTexture { get; } = new Texture2D(4, 4, TextureFormat.RGBA32, false);

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) { }

        public void SetPixel(int x, int y, Color color) { }
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }
    }

    public struct LayerMask
    {
        // Only the built-in "Default" layer exists here.
        public static int NameToLayer(string layerName) => layerName == "Default" ? 0 : -1;
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On }
}
