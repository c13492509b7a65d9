// Stand-in for the Unity engine (not the engine): audio state and the audio log (no sound is made).
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
    public enum AudioRolloffMode { Logarithmic }

    public class AudioClip : Object
    {
        public float length { get; }

        internal AudioClip(string name, float length)
        {
            this.name = name;
            this.length = length;
        }
    }

    public class AudioSource : Behaviour
    {
        float startedAt;
        bool playing;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public bool loop { get; set; }
        public float spatialBlend { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool ignoreListenerPause { get; set; }
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public AudioRolloffMode rolloffMode { get; set; }
        public float time { get; set; }

        // A non-looping clip ends once its remaining length has passed in unscaled time.
        public bool isPlaying => playing && clip != null && (loop || Time.unscaledTime - startedAt < clip.length - time);

        public void Play()
        {
            if (clip == null) return;
            if (!isActiveAndEnabled)
            {
                Debug.LogWarning("Can not play a disabled audio source");
                return;
            }
            playing = true;
            startedAt = Time.unscaledTime;
            EngineHost.RecordAudio($"play {clip.name} @{gameObject.name} vol={Format(volume)} loop={(loop ? "true" : "false")}");
        }

        public void Stop()
        {
            if (!isPlaying) return;
            playing = false;
            EngineHost.RecordAudio($"stop {clip.name} @{gameObject.name}");
        }

        public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
        {
            if (clip != null) EngineHost.RecordAudio($"oneshot {clip.name} vol={Format(volume * volumeScale)}");
        }

        /// <summary>
        /// Only records a log line in this stub, whereas Unity creates a temporary object that
        /// plays the clip.
        /// </summary>
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume = 1f)
        {
            if (clip == null) return;
            string at = string.Format(CultureInfo.InvariantCulture, "({0:F1},{1:F1},{2:F1})", position.x, position.y, position.z);
            EngineHost.RecordAudio($"clip {clip.name} at {at} vol={Format(volume)}");
        }

        static string Format(float v) => v.ToString("F2", CultureInfo.InvariantCulture);
    }

    public class AudioLowPassFilter : Behaviour
    {
        public float cutoffFrequency { get; set; } = 5000f;
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> values = new Dictionary<string, float>();

        /// <summary>
        /// Stores any name and returns true in this stub, unlike Unity, which returns false for a
        /// name that is not an exposed mixer parameter.
        /// </summary>
        public bool SetFloat(string name, float value)
        {
            values[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value) => values.TryGetValue(name, out value);
    }
}
