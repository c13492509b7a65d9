// Stand-in for the Unity engine (not the engine): immediate-mode GUI that records what OnGUI draws.
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
    /// <summary>
    /// With one member, a new GUIStyle's default alignment is MiddleCenter here, while Unity's is
    /// UpperLeft.
    /// </summary>
    public enum TextAnchor { MiddleCenter }
    /// <summary>
    /// Bold is the only value and so the default, so a new GUIStyle is bold here, whereas Unity's
    /// default FontStyle is Normal.
    /// </summary>
    public enum FontStyle { Bold }

    public class Font : Object { }

    public class RectOffset
    {
        public int left, right, top, bottom;
        public RectOffset(int left, int right, int top, int bottom)
        {
            this.left = left;
            this.right = right;
            this.top = top;
            this.bottom = bottom;
        }
    }

    public class GUIStyleState
    {
        public Color textColor = Color.black;
    }

    public class GUIStyle
    {
        public Font font;
        public int fontSize;
        public FontStyle fontStyle;
        public bool wordWrap;
        public TextAnchor alignment;
        public GUIStyleState normal = new GUIStyleState();
        public float fixedHeight;
        public RectOffset padding = new RectOffset(0, 0, 0, 0);

        public GUIStyle() { }
        public GUIStyle(GUIStyle other)
        {
            font = other.font;
            fontSize = other.fontSize;
            fontStyle = other.fontStyle;
            wordWrap = other.wordWrap;
            alignment = other.alignment;
            normal = new GUIStyleState { textColor = other.normal.textColor };
            fixedHeight = other.fixedHeight;
            padding = new RectOffset(other.padding.left, other.padding.right, other.padding.top, other.padding.bottom);
        }

        // A rough measure: lines (explicit and wrapped at about half the font size per character) times 1.3 × font size.
        public float CalcHeight(GUIContent content, float width)
        {
            float size = fontSize > 0 ? fontSize : 13f, lines = 0f;
            foreach (string line in (content.text ?? "").Split('\n'))
                lines += wordWrap ? System.Math.Max(1f, (float)System.Math.Ceiling(line.Length * size * 0.55f / System.Math.Max(1f, width))) : 1f;
            return lines * size * 1.3f + padding.top + padding.bottom;
        }
    }

    public class GUIContent
    {
        public static readonly GUIContent none = new GUIContent("");
        public string text;
        public GUIContent(string text) { this.text = text; }
    }

    public class GUISkin : Object
    {
        public Font font;
        public GUIStyle label = new GUIStyle(), button = new GUIStyle(), box = new GUIStyle();
    }

    public static class GUI
    {
        internal static readonly List<string> queuedClicks = new List<string>();
        internal static readonly Dictionary<int, float> queuedSliders = new Dictionary<int, float>();
        internal static List<string> drawn = new List<string>();
        static List<string> pass;
        static int sliderIndex;

        public static Color color { get; set; } = Color.white;
        public static GUISkin skin { get; set; } = new GUISkin();

        public static void Label(Rect position, string text) => Record("Label: " + text);
        public static void Label(Rect position, string text, GUIStyle style) => Record("Label: " + text);
        public static void Label(Rect position, GUIContent content, GUIStyle style) => Record("Label: " + content.text);
        public static void Box(Rect position, GUIContent content, GUIStyle style) => Record("Box: " + content.text);
        public static void DrawTexture(Rect position, Texture2D image) => Record("Texture");

        // True once for a click the host queued on this label.
        public static bool Button(Rect position, string text, GUIStyle style)
        {
            Record("Button: " + text);
            return pass != null && queuedClicks.Remove(text);
        }

        // The host's queued value for this slider (by draw order in the pass), else the value given.
        public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue)
        {
            if (pass != null && queuedSliders.TryGetValue(sliderIndex++, out float queued)) value = queued;
            Record("Slider: " + value.ToString(CultureInfo.InvariantCulture));
            return value;
        }

        /// <summary>
        /// Outside a BeginPass/EndPass pair nothing is recorded, and buttons and sliders return as
        /// if idle, whereas Unity throws when GUI functions are called outside OnGUI.
        /// </summary>
        static void Record(string line) => pass?.Add(line);

        internal static void BeginPass()
        {
            pass = new List<string>();
            sliderIndex = 0;
        }

        internal static void EndPass()
        {
            drawn = pass;
            pass = null;
            queuedSliders.Clear();
        }

        internal static void Clear()
        {
            queuedClicks.Clear();
            queuedSliders.Clear();
            drawn = new List<string>();
            color = Color.white;
        }
    }
}
