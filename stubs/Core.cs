// Stand-in for the Unity engine (not the engine): Time, Debug, Application, PlayerPrefs, JsonUtility, Resources, attributes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; internal set; }

        internal static void Clear()
        {
            time = deltaTime = unscaledTime = unscaledDeltaTime = 0f;
            timeScale = 1f;
            frameCount = 0;
        }
    }

    public static class Debug
    {
        public static void Log(object message) => EngineHost.WriteLog("[Log] " + message);
        public static void Log(object message, Object context) => Log(message);
        public static void LogWarning(object message) => EngineHost.WriteLog("[Warning] " + message);
        public static void LogWarning(object message, Object context) => LogWarning(message);
        public static void LogError(object message) => EngineHost.WriteLog("[Error] " + message);
        public static void LogError(object message, Object context) => LogError(message);
        public static void LogException(Exception exception, Object context = null) =>
            EngineHost.WriteLog("[Error] " + exception.GetType().Name + ": " + exception.Message + " at " + exception.TargetSite?.DeclaringType?.Name + "." + exception.TargetSite?.Name);
    }

    public static class Application
    {
        public static string streamingAssetsPath => Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
    }

    // In memory; kept in one small file when the host names one (FilePath): Save() writes it, and the
    // first key asked for after a launch reads it back.
    public static class PlayerPrefs
    {
        static Dictionary<string, object> values;

        public static string FilePath { get; set; }

        static Dictionary<string, object> Values => values ??= Read();

        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out object v) && v is int i ? i : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => Values.TryGetValue(key, out object v) && v is float f ? f : defaultValue;
        public static void SetInt(string key, int value) => Values[key] = value;
        public static void SetFloat(string key, float value) => Values[key] = value;
        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static void DeleteKey(string key) => Values.Remove(key);

        public static void Save()
        {
            if (FilePath == null) return;
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllLines(FilePath, Values.Select(p => p.Key + "\t" + (p.Value is int ? "int" : "float") + "\t" + Convert.ToString(p.Value, CultureInfo.InvariantCulture)));
        }

        // Forgets what is in memory; the next key asked for reads the file again.
        internal static void Clear() => values = null;

        static Dictionary<string, object> Read()
        {
            var read = new Dictionary<string, object>();
            if (FilePath == null || !File.Exists(FilePath)) return read;
            foreach (string[] p in File.ReadAllLines(FilePath).Select(line => line.Split('\t')).Where(p => p.Length == 3))
                read[p[0]] = p[1] == "int" ? (object)int.Parse(p[2], CultureInfo.InvariantCulture) : float.Parse(p[2], CultureInfo.InvariantCulture);
            return read;
        }
    }

    public static class JsonUtility
    {
        static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };

        public static T FromJson<T>(string json)
        {
            T result = JsonSerializer.Deserialize<T>(json, options);
            FillNulls(result, 0);
            return result;
        }

        // The engine's serializer never leaves strings, arrays, lists or [Serializable] classes null.
        static void FillNulls(object target, int depth)
        {
            if (target == null || depth > 10) return;
            foreach (FieldInfo f in target.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                Type t = f.FieldType;
                object value = f.GetValue(target);
                if (value == null)
                {
                    if (t == typeof(string)) value = "";
                    else if (t.IsArray) value = Array.CreateInstance(t.GetElementType(), 0);
                    else if (t.IsClass && (t.IsDefined(typeof(SerializableAttribute)) || typeof(IList).IsAssignableFrom(t)) && t.GetConstructor(Type.EmptyTypes) != null) value = Activator.CreateInstance(t);
                    f.SetValue(target, value);
                }
                if (value is IEnumerable items && !(value is string))
                {
                    foreach (object item in items) if (item != null && !item.GetType().IsPrimitive) FillNulls(item, depth + 1);
                }
                else if (value != null && t.IsClass && t != typeof(string)) FillNulls(value, depth + 1);
            }
        }
    }

    public static class Resources
    {
        // Only AudioClips: a WAV in the Resources folder beside the build output.
        public static T Load<T>(string path) where T : Object
        {
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".wav");
            if (typeof(T) != typeof(AudioClip) || !File.Exists(file)) return null;
            byte[] b = File.ReadAllBytes(file);
            int byteRate = 0, dataSize = 0;
            for (int i = 12; i + 8 <= b.Length; i += 8 + BitConverter.ToInt32(b, i + 4) + (BitConverter.ToInt32(b, i + 4) & 1))
            {
                string id = System.Text.Encoding.ASCII.GetString(b, i, 4);
                if (id == "fmt ") byteRate = BitConverter.ToInt32(b, i + 16);
                if (id == "data") dataSize = BitConverter.ToInt32(b, i + 4);
            }
            return byteRate > 0 ? new AudioClip(Path.GetFileNameWithoutExtension(file), dataSize / (float)byteRate) as T : null;
        }
    }

    // Attributes the game's files carry; only DefaultExecutionOrder, RequireComponent and
    // RuntimeInitializeOnLoadMethod are read.
    public enum RuntimeInitializeLoadType { BeforeSceneLoad, SubsystemRegistration }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        public RuntimeInitializeLoadType loadType { get; }
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType) { this.loadType = loadType; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DefaultExecutionOrder : Attribute
    {
        public int order { get; }
        public DefaultExecutionOrder(int order) { this.order = order; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }

    [AttributeUsage(AttributeTargets.Class)] public sealed class DisallowMultipleComponent : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class MinAttribute : Attribute { public MinAttribute(float min) { } }
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class TextAreaAttribute : Attribute { public TextAreaAttribute(int minLines, int maxLines) { } }
}
