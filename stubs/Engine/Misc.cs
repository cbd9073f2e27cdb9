// Stand-in for Unity: logging, application, display, cursor, keys, saved preferences, cameras,
// renderers, animators, audio and particles, each as plain as the scripts allow.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine(message);
        public static void LogError(object message) => Console.Error.WriteLine(message);
        public static void LogException(Exception exception) => Console.Error.WriteLine(exception);
    }

    public static class Application
    {
        public static bool isBatchMode { get; set; }
        /// <summary>Set by Quit; the start program ends its loop when it sees it.</summary>
        public static bool hasQuit { get; set; }
        public static void Quit() => hasQuit = true;
    }

    public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }

    public struct Resolution
    {
        public int width, height;
        public int refreshRate;
        public override string ToString() => $"{width} x {height} @ {refreshRate}Hz";
    }

    /// <summary>A stand-in display with a few modes.</summary>
    public static class Screen
    {
        /// <summary>
        /// A fixed list of modes in this stub, whatever the display; Unity reports the modes the
        /// monitor supports.
        /// </summary>
        public static Resolution[] resolutions { get; } =
        {
            new() { width = 1280, height = 720, refreshRate = 60 },
            new() { width = 1600, height = 900, refreshRate = 60 },
            new() { width = 1920, height = 1080, refreshRate = 60 },
            new() { width = 1920, height = 1080, refreshRate = 144 },
            new() { width = 2560, height = 1440, refreshRate = 60 },
        };
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;

        public static void SetResolution(int width, int height, FullScreenMode mode)
        {
            // The new size and mode show at once in this stub; Unity switches only when the
            // current frame has finished, so Screen.width keeps the old value until then.
            Screen.width = width;
            Screen.height = height;
            fullScreenMode = mode;
        }
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
    }

    public enum KeyCode { None, Escape, Return, Space, BackQuote, Tab }

    public static class Input
    {
        static readonly HashSet<KeyCode> s_Down = new(), s_Pressed = new();
        public static bool GetKeyDown(KeyCode key) => s_Down.Contains(key);

        /// <summary>The key reads as pressed during the next frame only.</summary>
        public static void PressKey(KeyCode key) => s_Pressed.Add(key);

        internal static void BeginFrame()
        {
            s_Down.Clear();
            s_Down.UnionWith(s_Pressed);
            s_Pressed.Clear();
        }

        internal static void EndFrame() => s_Down.Clear();
    }

    /// <summary>Preferences kept in a text file; Save writes it and the next start reads it.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, object> s_Values;
        static string s_Path = Environment.GetEnvironmentVariable("HEADSHOT_PREFS") ??
                               System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                                   "headshot", "prefs.txt");

        public static string path
        {
            get => s_Path;
            set
            {
                s_Path = value;
                s_Values = null;
            }
        }

        static Dictionary<string, object> Values
        {
            get
            {
                if (s_Values != null) return s_Values;
                s_Values = new Dictionary<string, object>();
                if (!File.Exists(s_Path)) return s_Values;
                foreach (var line in File.ReadAllLines(s_Path))
                {
                    var parts = line.Split('\t', 3);
                    if (parts.Length < 3) continue;
                    s_Values[parts[0]] = parts[1] switch
                    {
                        "int" => int.Parse(parts[2], CultureInfo.InvariantCulture),
                        "float" => float.Parse(parts[2], CultureInfo.InvariantCulture),
                        _ => parts[2],
                    };
                }
                return s_Values;
            }
        }

        static T Get<T>(string key, T defaultValue) => Values.TryGetValue(key, out var value) && value is T t ? t : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Get(key, defaultValue);
        public static int GetInt(string key, int defaultValue = 0) => Get(key, defaultValue);
        public static float GetFloat(string key, float defaultValue = 0) => Get(key, defaultValue);
        public static void SetString(string key, string value) => Values[key] = value;
        public static void SetInt(string key, int value) => Values[key] = value;
        public static void SetFloat(string key, float value) => Values[key] = value;
        public static bool HasKey(string key) => Values.ContainsKey(key);

        /// <summary>
        /// Only this call writes the file. Unity also saves PlayerPrefs when the application quits,
        /// but here values set after the last Save are lost at exit.
        /// </summary>
        public static void Save()
        {
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(Path.GetFullPath(s_Path)));
            File.WriteAllLines(s_Path, Values.Select(pair => pair.Value switch
            {
                int i => $"{pair.Key}\tint\t{i.ToString(CultureInfo.InvariantCulture)}",
                float f => $"{pair.Key}\tfloat\t{f.ToString("R", CultureInfo.InvariantCulture)}",
                _ => $"{pair.Key}\tstring\t{pair.Value}",
            }));
        }
    }

    public static class Gizmos
    {
        /// <summary>
        /// An empty body: nothing is drawn, where Unity draws a wireframe sphere in the Scene view.
        /// </summary>
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }

    public class Camera : Behaviour
    {
        public static Camera main =>
            Engine.Live<Camera>().FirstOrDefault(c => c.isActiveAndEnabled && c.CompareTag("MainCamera"));
    }

    public class Canvas : Behaviour { }

    public class Material : Object
    {
        public Color color = Color.white;
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material sharedMaterial = new();
        [NonSerialized] Material m_Instance;

        /// <summary>Each renderer gets its own copy of its material on first use, as in Unity.</summary>
        public Material material
        {
            get => m_Instance ??= new Material { name = sharedMaterial.name, color = sharedMaterial.color };
            set => m_Instance = value;
        }

        public Color shownColour => (m_Instance ?? sharedMaterial).color;
    }

    public class MeshRenderer : Renderer { }

    public class Animator : Behaviour
    {
        [NonSerialized] readonly Dictionary<string, bool> m_Bools = new();
        public void SetBool(string name, bool value) => m_Bools[name] = value;
        public bool GetBool(string name) => m_Bools.TryGetValue(name, out var value) && value;
    }

    /// <summary>A blank clip: only its length.</summary>
    public class AudioClip : Object
    {
        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new() { name = name, length = (float)lengthSamples / frequency };
    }

    public static class AudioSettings
    {
        /// <summary>
        /// The audio clock here is the game clock; Unity's dspTime comes from the audio system's
        /// own sample count and does not follow game time.
        /// </summary>
        public static double dspTime => Time.timeAsDouble;
    }

    /// <summary>
    /// Plays silently: its time runs with the frames up to the clip's length; a clip that does not
    /// loop then stops and its time is 0 again, as in Unity.
    /// </summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1;
        public bool loop;
        public bool playOnAwake;
        [NonSerialized] float m_Time;
        [NonSerialized] double? m_ScheduledAt;
        public bool isPlaying { get; private set; }

        public float time
        {
            get => m_Time;
            set => m_Time = clip == null ? 0 : Mathf.Clamp(value, 0, clip.length);
        }

        public void Play()
        {
            m_ScheduledAt = null;
            isPlaying = true;
        }

        public void PlayScheduled(double time) => m_ScheduledAt = time;

        public void Stop()
        {
            isPlaying = false;
            m_Time = 0;
        }

        internal override void OnEngineAwake()
        {
            if (playOnAwake) Play();
        }

        internal static void Tick(float deltaTime)
        {
            foreach (var source in Engine.Live<AudioSource>().Where(s => s.isActiveAndEnabled).ToList())
            {
                if (source.m_ScheduledAt <= AudioSettings.dspTime) source.Play();
                if (!source.isPlaying || source.clip == null) continue;
                source.m_Time += deltaTime;
                if (source.m_Time < source.clip.length) continue;
                if (source.loop && source.clip.length > 0) source.m_Time %= source.clip.length;
                else
                {
                    source.m_Time = 0;
                    source.isPlaying = false;
                }
            }
        }
    }

    public enum ParticleSystemStopAction { None, Disable, Destroy, Callback }

    /// <summary>Plays for its duration, then stops and, as its stop action says, tells or destroys its object.</summary>
    public class ParticleSystem : Component
    {
        public struct MainModule
        {
            readonly ParticleSystem m_System;
            internal MainModule(ParticleSystem system) => m_System = system;
            public float duration { get => m_System.m_Duration; set => m_System.m_Duration = value; }
            public bool loop { get => m_System.m_Loop; set => m_System.m_Loop = value; }
            public bool playOnAwake { get => m_System.m_PlayOnAwake; set => m_System.m_PlayOnAwake = value; }
            public Color startColor { get => m_System.m_StartColor; set => m_System.m_StartColor = value; }
            public ParticleSystemStopAction stopAction { get => m_System.m_StopAction; set => m_System.m_StopAction = value; }
        }

        float m_Duration = 1;
        bool m_Loop;
        bool m_PlayOnAwake = true;
        Color m_StartColor = Color.white;
        ParticleSystemStopAction m_StopAction;
        [NonSerialized] float m_Time;

        public MainModule main => new(this);
        public bool isPlaying { get; private set; }
        public float time => m_Time;

        public void Play()
        {
            m_Time = 0;
            isPlaying = true;
        }

        public void Stop()
        {
            // Stopping takes effect at once here. Unity lets live particles die first and only
            // then runs the stop action, and its Disable action deactivates the object, which this
            // stub ignores.
            if (!isPlaying) return;
            isPlaying = false;
            if (m_StopAction == ParticleSystemStopAction.Callback) Engine.SendToObject(gameObject, "OnParticleSystemStopped");
            if (m_StopAction == ParticleSystemStopAction.Destroy) Destroy(gameObject);
        }

        internal override void OnEngineAwake()
        {
            if (m_PlayOnAwake) Play();
        }

        internal static void Tick(float deltaTime)
        {
            foreach (var system in Engine.Live<ParticleSystem>().Where(s => s.isPlaying && s.gameObject.activeInHierarchy).ToList())
            {
                system.m_Time += deltaTime;
                if (!system.m_Loop && system.m_Time >= system.m_Duration) system.Stop();
            }
        }
    }
}
