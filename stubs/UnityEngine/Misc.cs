// Part of the engine stand-in for UnityEngine: the static services (Time, Input, Screen,
// Application, SystemInfo, Debug, Resources, Physics2D, RectTransformUtility, SceneManager),
// assets (TextAsset, Texture2D, Sprite), the engine components (Animator, AudioSource, colliders,
// Camera, ...), attributes and enums.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static float realtimeSinceStartup { get; internal set; }
    }

    public enum KeyCode
    {
        None = 0,
        Escape = 27,
        Space = 32
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> Held = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> PendingDown = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> PendingUp = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> Down = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> Up = new HashSet<KeyCode>();
        internal static readonly Dictionary<string, float> Axes = new Dictionary<string, float>();
        internal static Vector3 Mouse;
        internal static bool MouseHeld;
        internal static bool PendingMouseDown;
        internal static bool PendingMouseUp;
        internal static bool MouseDown;
        internal static bool MouseUp;

        public static Vector3 mousePosition
        {
            get { return Mouse; }
        }

        public static bool GetKey(KeyCode key)
        {
            return Held.Contains(key);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return Down.Contains(key);
        }

        public static bool GetKeyUp(KeyCode key)
        {
            return Up.Contains(key);
        }

        public static float GetAxis(string axisName)
        {
            float v;
            return Axes.TryGetValue(axisName, out v) ? v : 0f;
        }

        public static bool GetMouseButton(int button)
        {
            return button == 0 && MouseHeld;
        }

        public static bool GetMouseButtonDown(int button)
        {
            return button == 0 && MouseDown;
        }

        public static bool GetMouseButtonUp(int button)
        {
            return button == 0 && MouseUp;
        }

        internal static void Latch()
        {
            Down.UnionWith(PendingDown);
            Up.UnionWith(PendingUp);
            PendingDown.Clear();
            PendingUp.Clear();
            MouseDown = PendingMouseDown;
            MouseUp = PendingMouseUp;
            PendingMouseDown = false;
            PendingMouseUp = false;
        }

        internal static void EndFrame()
        {
            Down.Clear();
            Up.Clear();
            MouseDown = false;
            MouseUp = false;
        }

        internal static void Reset()
        {
            Held.Clear();
            PendingDown.Clear();
            PendingUp.Clear();
            Axes.Clear();
            Mouse = Vector3.zero;
            MouseHeld = false;
            PendingMouseDown = false;
            PendingMouseUp = false;
            EndFrame();
        }
    }

    public enum ScreenOrientation
    {
        Unknown = 0,
        Portrait = 1,
        LandscapeLeft = 3,
        LandscapeRight = 4,
        AutoRotation = 5
    }

    public static class Screen
    {
        /// <summary>
        /// The screen size is fixed at 800 by 480 with 160 dpi here, while Unity reports the real
        /// display.
        /// </summary>
        public static int width
        {
            get { return 800; }
        }

        public static int height
        {
            get { return 480; }
        }

        public static float dpi
        {
            get { return 160f; }
        }

        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
    }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English,
        Estonian, Faroese, Finnish, French, German, Greek, Hebrew, Icelandic, Indonesian, Italian, Japanese,
        Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak,
        Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified,
        ChineseTraditional, Unknown, Hungarian
    }

    public static class Application
    {
        private static string s_PersistentDataPath;
        private static string s_DataPath;

        /// <summary>
        /// These flags are constants in this stub, while Unity reports the actual player or editor
        /// state.
        /// </summary>
        public static bool isPlaying
        {
            get { return true; }
        }

        public static bool isEditor
        {
            get { return false; }
        }

        public static bool isMobilePlatform
        {
            get { return false; }
        }

        // Settable here (not in Unity) so the host can choose the folders; the setter creates them.
        public static string persistentDataPath
        {
            get
            {
                if (s_PersistentDataPath == null)
                {
                    persistentDataPath = Path.Combine(Path.GetTempPath(), "unity-standin", "persistent");
                }
                return s_PersistentDataPath;
            }
            set
            {
                Directory.CreateDirectory(value);
                s_PersistentDataPath = value;
            }
        }

        public static string dataPath
        {
            get
            {
                if (s_DataPath == null)
                {
                    dataPath = Path.Combine(AppContext.BaseDirectory, "Data");
                }
                return s_DataPath;
            }
            set
            {
                Directory.CreateDirectory(value);
                s_DataPath = value;
            }
        }

        public static string bundleIdentifier
        {
            get { return "com.example.arenagame"; }
        }

        public static string version
        {
            get { return "1.0"; }
        }

        public static SystemLanguage systemLanguage
        {
            get { return SystemLanguage.English; }
        }

        /// <summary>
        /// Only prints the URL to standard output; Unity hands it to the system to open.
        /// </summary>
        public static void OpenURL(string url)
        {
            Console.Out.WriteLine("OpenURL: " + url);
        }

        public static void Quit()
        {
            Host.Quit();
        }
    }

    public static class SystemInfo
    {
        /// <summary>
        /// Hashes the machine and user names, so the value follows the host account, unlike Unity,
        /// which gives an identifier of the device.
        /// </summary>
        public static string deviceUniqueIdentifier
        {
            get
            {
                uint h = 2166136261;
                foreach (char ch in Environment.MachineName + "/" + Environment.UserName)
                {
                    h = (h ^ ch) * 16777619;
                }
                return "standin-" + h.ToString("x8");
            }
        }

        public static string deviceModel
        {
            get { return "Engine stand-in"; }
        }

        public static string operatingSystem
        {
            get { return RuntimeInformation.OSDescription; }
        }
    }

    public static class Debug
    {
        /// <summary>
        /// The Debug calls write to standard output, not to a Unity log or console window.
        /// </summary>
        public static void Log(object message)
        {
            Console.Out.WriteLine("[Log] " + message);
        }

        public static void LogWarning(object message)
        {
            Console.Out.WriteLine("[Warning] " + message);
        }

        public static void LogError(object message)
        {
            Console.Out.WriteLine("[Error] " + message);
        }

        /// <summary>
        /// Besides printing, the exception is added to Host.Exceptions, holding that list's lock
        /// while adding.
        /// </summary>
        public static void LogException(Exception exception)
        {
            Console.Out.WriteLine("[Exception] " + exception);
            lock (Host.Exceptions)
            {
                Host.Exceptions.Add(exception);
            }
        }

        /// <summary>
        /// Does nothing in this stub.
        /// </summary>
        public static void ClearDeveloperConsole()
        {
        }
    }

    // ---- assets ----

    public class TextAsset : Object
    {
        internal byte[] m_Bytes = new byte[0];
        internal string m_Text = "";

        public string text
        {
            get { return m_Text; }
        }

        public byte[] bytes
        {
            get { return m_Bytes; }
        }
    }

    public class Texture : Object
    {
        internal int m_Width;
        internal int m_Height;

        public int width
        {
            get { return m_Width; }
        }

        public int height
        {
            get { return m_Height; }
        }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            m_Width = width;
            m_Height = height;
        }

        // Reads the size from a PNG header; anything else is refused.
        public bool LoadImage(byte[] data)
        {
            if (data == null || data.Length < 24 || data[0] != 0x89 || data[1] != (byte)'P' || data[2] != (byte)'N'
                || data[3] != (byte)'G' || data[12] != (byte)'I' || data[13] != (byte)'H' || data[14] != (byte)'D' || data[15] != (byte)'R')
            {
                return false;
            }
            m_Width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
            m_Height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
            return true;
        }
    }

    public sealed class Sprite : Object
    {
        internal Texture2D m_Texture;
        internal Rect m_Rect;
        internal Vector2 m_Pivot;

        private Sprite()
        {
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            Sprite s = new Sprite();
            s.m_Texture = texture;
            s.m_Rect = rect;
            s.m_Pivot = pivot;
            return s;
        }

        public Texture2D texture
        {
            get { return m_Texture; }
        }

        public Rect rect
        {
            get { return m_Rect; }
        }

        public Vector2 pivot
        {
            get { return m_Pivot; }
        }
    }

    public static class Resources
    {
        private static readonly string[] TextExtensions = { ".txt", ".json", ".bytes", ".xml", ".csv" };
        private static readonly string[] ImageExtensions = { ".png", ".jpg", ".jpeg" };
        private static readonly Dictionary<string, Object> s_Cache = new Dictionary<string, Object>();

        public static Object Load(string path)
        {
            string file = FindFile(path);
            return file == null ? null : LoadFile(file, false);
        }

        /// <summary>
        /// Types are not filtered when searching; a file found first under another type makes this
        /// return null, since the cast fails.
        /// </summary>
        public static T Load<T>(string path) where T : Object
        {
            string file = FindFile(path);
            return file == null ? null : LoadFile(file, typeof(T) == typeof(Sprite)) as T;
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            List<T> list = new List<T>();
            string dir = Path.Combine(Host.ResourcesPath, path ?? "");
            bool sprite = typeof(T) == typeof(Sprite);
            if (Directory.Exists(dir))
            {
                List<string> files = new List<string>(Directory.GetFiles(dir, "*", SearchOption.AllDirectories));
                files.Sort((a, b) => string.CompareOrdinal(Path.GetFileName(a), Path.GetFileName(b)));
                foreach (string f in files)
                {
                    if (LoadFile(f, sprite) is T t)
                    {
                        list.Add(t);
                    }
                }
            }
            else
            {
                string file = FindFile(path);
                if (file != null && LoadFile(file, sprite) is T t)
                {
                    list.Add(t);
                }
            }
            return list.ToArray();
        }

        private static string FindFile(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }
            string basePath = Path.Combine(Host.ResourcesPath, path);
            foreach (string ext in TextExtensions)
            {
                if (File.Exists(basePath + ext))
                {
                    return basePath + ext;
                }
            }
            foreach (string ext in ImageExtensions)
            {
                if (File.Exists(basePath + ext))
                {
                    return basePath + ext;
                }
            }
            return null;
        }

        private static Object LoadFile(string file, bool asSprite)
        {
            string ext = Path.GetExtension(file).ToLowerInvariant();
            bool isText = Array.IndexOf(TextExtensions, ext) >= 0;
            bool isImage = Array.IndexOf(ImageExtensions, ext) >= 0;
            if (!isText && !isImage)
            {
                return null;
            }
            string key = (isImage && asSprite ? "sprite:" : "asset:") + Path.GetFullPath(file);
            Object cached;
            if (s_Cache.TryGetValue(key, out cached) && cached)
            {
                return cached;
            }
            string name = Path.GetFileNameWithoutExtension(file);
            byte[] data = File.ReadAllBytes(file);
            Object result;
            if (isText)
            {
                TextAsset ta = new TextAsset();
                ta.m_Bytes = data;
                using (StreamReader r = new StreamReader(new MemoryStream(data), Encoding.UTF8, true))
                {
                    ta.m_Text = r.ReadToEnd();
                }
                result = ta;
            }
            else
            {
                // A JPEG reaches this point too, but LoadImage refuses it, so it loads as a
                // texture of size 0 by 0.
                Texture2D tex = new Texture2D(0, 0);
                tex.LoadImage(data);
                tex.name = name;
                result = tex;
                if (asSprite)
                {
                    result = Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                }
            }
            result.name = name;
            s_Cache[key] = result;
            return result;
        }

        internal static void Reset()
        {
            s_Cache.Clear();
        }
    }

    // ---- engine components ----

    public sealed class AudioSource : Behaviour
    {
        [SerializeField]
        internal bool m_Mute;
        [SerializeField]
        internal float m_Volume = 1f;
        [SerializeField]
        internal bool m_Loop;
        internal bool m_IsPlaying;

        public bool mute
        {
            get { return m_Mute; }
            set { m_Mute = value; }
        }

        public float volume
        {
            get { return m_Volume; }
            set { m_Volume = value; }
        }

        public bool loop
        {
            get { return m_Loop; }
            set { m_Loop = value; }
        }

        public bool isPlaying
        {
            get { return m_IsPlaying; }
        }

        /// <summary>
        /// Only sets a flag: no sound plays, and isPlaying stays true until Stop, while Unity
        /// clears it when a non-looping clip ends.
        /// </summary>
        public void Play()
        {
            m_IsPlaying = true;
        }

        public void Stop()
        {
            m_IsPlaying = false;
        }
    }

    public class Animator : Behaviour
    {
        // How long every state plays before its end event.
        public static float ClipLength = 0.5f;
        internal static readonly int DefaultState = StringToHash("Default");

        internal bool m_Playing;
        internal int m_State;
        internal float m_Elapsed;

        public static int StringToHash(string name)
        {
            int h = 17;
            foreach (char c in name ?? "")
            {
                h = unchecked(h * 31 + c);
            }
            return h;
        }

        /// <summary>
        /// The hash is not looked up in any controller; any value is taken as a state.
        /// </summary>
        public void Play(int stateNameHash)
        {
            if (!isActiveAndEnabled)
            {
                return;
            }
            m_State = stateNameHash;
            m_Elapsed = 0f;
            m_Playing = true;
        }

        public void Stop()
        {
            m_Playing = false;
        }

        public void Rebind()
        {
            m_Playing = false;
            m_Elapsed = 0f;
        }

        internal override void EngineEnable()
        {
            m_State = DefaultState;
            m_Elapsed = 0f;
            m_Playing = true;
        }

        internal override void EngineDisable()
        {
            m_Playing = false;
        }

        // Advances the playing state; true when it just ended.
        internal bool Advance(float deltaTime)
        {
            if (!m_Playing || !isActiveAndEnabled)
            {
                return false;
            }
            m_Elapsed += deltaTime;
            if (m_Elapsed >= ClipLength - 1E-05f)
            {
                m_Playing = false;
                return true;
            }
            return false;
        }
    }

    public class Collider2D : Behaviour
    {
        [SerializeField]
        internal bool m_IsTrigger;

        public bool isTrigger
        {
            get { return m_IsTrigger; }
            set { m_IsTrigger = value; }
        }
    }

    public sealed class CircleCollider2D : Collider2D
    {
        [SerializeField]
        internal float m_Radius = 0.5f;

        public float radius
        {
            get { return m_Radius; }
            set { m_Radius = value; }
        }

        internal float WorldRadius
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return m_Radius * Math.Max(Math.Abs(s.x), Math.Abs(s.y));
            }
        }
    }

    public class Collision2D
    {
        internal Collider2D m_Collider;

        public Collider2D collider
        {
            get { return m_Collider; }
        }
    }

    public sealed class Rigidbody : Component
    {
    }

    public sealed class Rigidbody2D : Component
    {
    }

    public class Renderer : Component
    {
    }

    public sealed class Camera : Behaviour
    {
        /// <summary>
        /// The MainCamera tag is not checked, unlike Unity: the first active, enabled Camera is
        /// returned.
        /// </summary>
        public static Camera main
        {
            get
            {
                foreach (Camera c in Engine.AllComponents<Camera>())
                {
                    if (c.isActiveAndEnabled)
                    {
                        return c;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Returns the point unchanged, with no projection through the camera as in Unity.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return position;
        }
    }

    public sealed class GUIStyle
    {
    }

    public static class Physics2D
    {
        /// <summary>
        /// Only circle colliders are tested, where Unity checks every 2D collider shape.
        /// </summary>
        public static Collider2D OverlapPoint(Vector2 point)
        {
            foreach (CircleCollider2D c in Engine.AllComponents<CircleCollider2D>())
            {
                if (c.isActiveAndEnabled && Vector3.Distance(c.transform.position, point) <= c.WorldRadius)
                {
                    return c;
                }
            }
            return null;
        }
    }

    public static class RectTransformUtility
    {
        // The rect's world rectangle (position, size, pivot, lossy scale) is taken as screen space.
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint)
        {
            Vector2 local;
            ScreenPointToLocalPointInRectangle(rect, screenPoint, null, out local);
            Rect r = rect.rect;
            return local.x >= r.x && local.x <= r.x + r.width && local.y >= r.y && local.y <= r.y + r.height;
        }

        /// <summary>
        /// The camera argument is ignored and the result is always true, while Unity can return
        /// false when the point misses the rectangle's plane.
        /// </summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            Vector3 p = rect.InverseTransformPoint(new Vector3(screenPoint.x, screenPoint.y, rect.position.z));
            localPoint = new Vector2(p.x, p.y);
            return true;
        }
    }

    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }

    // ---- attributes (markers only; SerializeField is read by the serializer) ----

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    public abstract class PropertyAttribute : Attribute
    {
    }

    public class SpaceAttribute : PropertyAttribute
    {
        public SpaceAttribute(float height)
        {
        }
    }

    public sealed class RangeAttribute : PropertyAttribute
    {
        public RangeAttribute(float min, float max)
        {
        }
    }

    public class TooltipAttribute : PropertyAttribute
    {
        public TooltipAttribute(string tooltip)
        {
        }
    }

    public class TextAreaAttribute : PropertyAttribute
    {
    }

    public sealed class HideInInspector : Attribute
    {
    }

    public sealed class AddComponentMenu : Attribute
    {
        public AddComponentMenu(string menuName)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public RequireComponent(Type requiredComponent)
        {
        }
    }

    public sealed class ExecuteInEditMode : Attribute
    {
    }

    public sealed class DisallowMultipleComponent : Attribute
    {
    }

    public sealed class ContextMenu : Attribute
    {
        public ContextMenu(string itemName)
        {
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>
        /// Only prints the name; no scene is loaded, unlike Unity.
        /// </summary>
        public static void LoadScene(string sceneName)
        {
            Console.Out.WriteLine("LoadScene: " + sceneName);
        }
    }
}
