/*
 * Loads key=value text resources and images from layered folders that vary by a "-sys" marker, a
 * language code and a "port"/"land" orientation, and lets scene components pick one key from a
 * list and remember the pick. One shared ResourceManager is created on first use from the system
 * language and the current screen orientation; its constructor runs Load, which asks PathOf for
 * candidate files in a fixed order and merges each one into Values through LoadValues, where
 * values read from asset Resources folders are not overwritten by data-folder ones.
 * TelvelixResource components add themselves to that manager's Components on awake and remove
 * themselves on destroy; assigning a new manager moves them across and calls Update on those whose
 * selected key is language- or orientation-dependent. Typed getters parse strings from Values,
 * textures and sprites are searched directly in the same folder layout, and Save and Delete write
 * or remove the value files for the current language and orientation.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;
using UnityEngine.Events;

namespace Telvelix
{
    /// <summary>
    /// Base component holding an ordered list of keys with one selected index, optionally persisted
    /// in TelvelixPrefs under PrefName, and registered with the shared manager so a language or
    /// orientation switch can refresh it.
    /// </summary>
    [ExecuteInEditMode, AddComponentMenu("Telvelix")]
    public abstract class TelvelixResource : TelvelixComponent, ITelvelixResource
    {
        /// <summary>
        /// Backing field for Managers; it stays null until the getter first builds it.
        /// </summary>
        private static ResourceManager m_Managers;

        #region Types
        /// <summary>
        /// Folder name prefixes handed to PathOf as the type argument, e.g. RES_LANG gives folders
        /// such as "lang", "lang-en" and "lang-sys-land".
        /// </summary>
        public static string RES_IMAGE = "image";
        public static string RES_SOUND = "sound";
        public static string RES_MODEL = "model";
        public static string RES_LANG = "lang";
        public static string RES_FILE = "file";
        public static string RES_FONT = "font";
        public static string RES_ANIM = "anim";
        /// <summary>
        /// Appended to the value file name only when Save runs in the editor.
        /// </summary>
        public static string RES_VALUE_EXTENSION = ".txt";
        /// <summary>
        /// Builds a new lower-cased array on every read, listing file, font, image, model, sound
        /// and lang in that order; RES_ANIM is not among them.
        /// </summary>
        public static string[] RES_TYPES
        {
            get
            {
                return new string[] {
            RES_FILE.ToLower(),RES_FONT.ToLower(),RES_IMAGE.ToLower(),RES_MODEL.ToLower(),RES_SOUND.ToLower(),RES_LANG.ToLower()
        };
            }
        }
        #endregion

        #region Managers
        /// <summary>
        /// The single manager every static getter and every component goes through.
        /// </summary>
        public static ResourceManager Managers
        {
            get
            {
                if (m_Managers == null)
                {
                    // The constructor also runs Load, so the first read of Managers reads all
                    // value files for the system language.
                    m_Managers = new ResourceManager(Local.From(Application.systemLanguage), Screen.orientation);
                }
                return m_Managers;
            }
            set
            {
                // A null value or the same manager leaves everything as it is.
                if (value != null && !value.Equals(m_Managers))
                {
                    // Both flags are taken before the swap, from the outgoing and incoming
                    // managers, and decide which components need Update below.
                    var isLocalChanged = !m_Managers.Local.Equals(value.Local);
                    var isSreenChanged = m_Managers.ScreenOrientation != value.ScreenOrientation;
                    // Registered components move to the new manager, so they refresh now and on
                    // later changes.
                    value.Components.AddRange(m_Managers.Components);
                    m_Managers.Components.Clear();
                    m_Managers = value;

                    // A component is updated only when its selected key exists in the new
                    // manager's Values and the value's flag matches what changed; e.g. a
                    // language-only switch updates a key whose value has IsLocal true but skips
                    // one whose value has only IsScreen true.
                    for (var i = 0; i < m_Managers.Components.Count; i++)
                    {
                        var rc = m_Managers.Components[i];

                        // The lookup uses the new manager's Values, so a key that the new manager
                        // did not load never triggers Update.
                        var vi = m_Managers.Values.GetValue(rc.SelectedKey);
                        if (isLocalChanged && vi != null && vi.IsLocal)
                        {
                            rc.Update();
                        }
                        else if (isSreenChanged && vi != null && vi.IsScreen)
                        {
                            rc.Update();
                        }
                    }
                }
            }
        }
        #endregion
        #region Screen
        /// <summary>
        /// Maps an orientation to the folder suffix PathOf uses. AutoRotation and Unknown fall back
        /// to the live screen size: 1920x1080 gives "land", while a square screen gives "port"
        /// because width is not greater than height.
        /// </summary>
        public static string NameOf(ScreenOrientation orientaion)
        {
            if (orientaion == ScreenOrientation.AutoRotation || orientaion == ScreenOrientation.Unknown)
            {
                return Screen.width > Screen.height ? "land" : "port";
            }

            return orientaion == ScreenOrientation.LandscapeLeft || orientaion == ScreenOrientation.LandscapeRight ? "land" : "port";
        }
        /// <summary>
        /// Inverse of NameOf, case-insensitive. "land" always gives LandscapeLeft, so
        /// LandscapeRight does not round-trip; null or any other text gives Unknown.
        /// </summary>
        public static ScreenOrientation ScreenOrientationOf(string name)
        {
            if (name == null)
            {
                return ScreenOrientation.Unknown;
            }

            name = name.ToLower();
            if (name == "land")
            {
                return ScreenOrientation.LandscapeLeft;
            }
            else if (name == "port")
            {
                return ScreenOrientation.Portrait;
            }
            return ScreenOrientation.Unknown;
        }

        #endregion


        /// <summary>
        /// Raised by the SelectedIndex setter after the index is stored and saved to prefs.
        /// </summary>
        public UnityEvent OnSelectionChanged;
        /// <summary>
        /// Candidate keys, typically names of entries in the manager's Values.
        /// </summary>
        [SerializeField, HideInInspector]
        private string[] m_Keys;//values key
        /// <summary>
        /// Prefs key under which the selected index is stored; empty means the selection is not
        /// persisted.
        /// </summary>
        [SerializeField, HideInInspector]
        private string m_PrefName;
        /// <summary>
        /// Raw stored index; the SelectedIndex getter clamps it, so it may be out of range for the
        /// current Keys.
        /// </summary>
        [SerializeField, HideInInspector]
        private int m_CurrentIndex = -1;//-1 is unknown,0~(keys lenght-1) is key index
        /// <summary>
        /// Lazily created by Style when unset.
        /// </summary>
        [SerializeField]
        private GUIStyle m_Style;

        protected TelvelixResource()
            : base()
        {
        }
        /// <summary>
        /// The setters below raise hasChanged, which this mode relies on to trigger an update.
        /// </summary>
        public override UpdateMode UpdateMode
        {
            get { return UpdateMode.UpdateIfChange; }
        }
        #region KeyValues
        /// <summary>
        /// The getter stores an empty array in place of null, so callers can read Length without
        /// checking.
        /// </summary>
        public virtual string[] Keys
        {
            get
            {
                if (m_Keys == null) m_Keys = new string[0];
                return m_Keys;
            }
            set
            {
                // Only a different reference counts: a null or empty array is ignored, and a new
                // array with the same contents still sets hasChanged. The stored index is not
                // reset; the SelectedIndex getter clamps it.
                if (m_Keys != value)
                {
                    if (value != null && value.Length > 0)
                    {
                        m_Keys = value;
                        hasChanged = true;
                    }
                }
            }
        }
        /// <summary>
        /// The getter clamps the stored index: no keys gives -1, a negative index gives 0, and an
        /// index past the end gives the last one, e.g. stored 5 with 3 keys reads as 2.
        /// </summary>
        public int SelectedIndex
        {
            get
            {
                if (Keys.Length == 0)
                {
                    return -1;
                }

                if (m_CurrentIndex < 0)
                {
                    return 0;
                }

                if (m_CurrentIndex >= Keys.Length)
                {
                    return Keys.Length - 1;
                }

                return m_CurrentIndex;
            }
            set
            {
                // The comparison is against the raw stored index, not the clamped getter value.
                if (m_CurrentIndex != value)
                {
                    // The value goes through TelvelixMath.InRange with bounds 0 and Keys.Length;
                    // with no keys the index is stored as -1.
                    m_CurrentIndex = Keys.Length == 0 ? -1 : TelvelixMath.InRange(value, 0, Keys.Length);

                    // The index is written and saved immediately, so a restart restores it through
                    // loadPrefs.
                    if (!String.IsNullOrEmpty(PrefName))
                    {
                        TelvelixPrefs.Default.SetInt(PrefName, m_CurrentIndex);
                        TelvelixPrefs.Default.Save();
                    }
                    hasChanged = true;
                    OnSelectionChanged.Invoke();
                }
            }
        }
        /// <summary>
        /// The getter returns the empty string when there are no keys.
        /// </summary>
        public string SelectedKey
        {
            get
            {
                var iIndex = SelectedIndex;
                return Keys != null && iIndex >= 0 && iIndex < Keys.Length ? Keys[iIndex] : String.Empty;
            }
            set
            {
                // Matching is case-insensitive and the first match wins, e.g. keys {"en","fr"}
                // with "FR" selects index 1; null, empty or unmatched text leaves the selection
                // unchanged.
                if (String.IsNullOrEmpty(value))
                {
                    return;
                }
                value = value.ToUpper();
                for (var i = 0; i < Keys.Length; i++)
                {
                    if (value == Keys[i].ToUpper())
                    {
                        this.SelectedIndex = i;
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// Changing the name deletes the entry stored under the old name and then reloads the index
        /// from the new one.
        /// </summary>
        public string PrefName
        {
            get { return m_PrefName; }
            set
            {
                if (m_PrefName != value)
                {
                    if (!String.IsNullOrEmpty(m_PrefName))
                    {
                        TelvelixPrefs.Default.Remove(m_PrefName);
                    }

                    m_PrefName = value;
                    loadPrefs();
                }
            }
        }
        /// <summary>
        /// Never returns null; a null assignment is ignored.
        /// </summary>
        public GUIStyle Style
        {
            get
            {
                if (m_Style == null)
                {
                    m_Style = new GUIStyle();
                }
                return m_Style;
            }
            set
            {
                if (m_Style != value && value != null)
                {
                    m_Style = value;
                    hasChanged = true;
                }
            }
        }
        #endregion
        #region Unity Methods

        /// <summary>
        /// Removes the component from whichever manager is current, which holds it because the
        /// Managers setter moves all registered components.
        /// </summary>
        void OnDestroy()
        {
            Managers.Components.Remove(this);
        }

        /// <summary>
        /// Registration lets the Managers setter call Update on this component after a manager
        /// switch.
        /// </summary>
        protected override void onAwake()
        {
            Managers.Components.Add(this);
        }
        /// <summary>
        /// The saved index is applied after base start; a missing prefs entry yields -1.
        /// </summary>
        protected override void onStart()
        {
            base.onStart();
            loadPrefs();
        }
        /// <summary>
        /// Does nothing when no prefs name is set.
        /// </summary>
        void loadPrefs()
        {
            if (!String.IsNullOrEmpty(m_PrefName))
            {
                SelectedIndex = TelvelixPrefs.Default.GetInt(m_PrefName, -1);
            }
        }
        #endregion

        #region Current
        /// <summary>
        /// Wraps to the first key after the last, e.g. with 3 keys index 2 moves to 0.
        /// </summary>
        public void Next()
        {
            var next = SelectedIndex + 1;
            SelectedIndex = next >= Keys.Length ? 0 : next;
        }

        /// <summary>
        /// Stops at the first key instead of wrapping, so at index 0 it stays at 0.
        /// </summary>
        public void Pre()
        {
            var pre = SelectedIndex - 1;
            SelectedIndex = pre < 0 ? 0 : pre;
        }
        #endregion

        #region Get Values

        /// <summary>
        /// Static shortcuts that forward to the current manager, so callers need no manager
        /// reference.
        /// </summary>
        public static String GetString(String name, String def = "")
        {
            return Managers.GetString(name, def);
        }
        public static int GetInt(String name, int def = 0)
        {
            return Managers.GetInt(name, def);
        }

        public static float GetFloat(String name, float def = 0)
        {
            return Managers.GetFloat(name, def);
        }

        public static long GetLong(String name, long def = 0)
        {
            return Managers.GetLong(name, def);
        }

        public static String[] GetStringArray(String name, String[] def)
        {
            return Managers.GetStringArray(name, def);
        }
        public static String[] GetStringArray(String name)
        {
            return Managers.GetStringArray(name);
        }
        public static int[] GetIntArray(String name, int[] def)
        {
            return Managers.GetIntArray(name, def);
        }
        public static int[] GetIntArray(String name)
        {
            return Managers.GetIntArray(name);
        }

        public static float[] GetFloatArray(String name, float[] def)
        {
            return Managers.GetFloatArray(name, def);
        }
        public static float[] GetFloatArray(String name)
        {
            return Managers.GetFloatArray(name);
        }

        public static long[] GetLongArray(String name, long[] def)
        {
            return Managers.GetLongArray(name, def);
        }
        public static long[] GetLongArray(String name)
        {
            return Managers.GetLongArray(name);
        }

        public static double[] GetDoubleArray(String name, double[] def)
        {
            return Managers.GetDoubleArray(name, def);
        }
        public static double[] GetDoubleArray(String name)
        {
            return Managers.GetDoubleArray(name);
        }

        public static Texture2D GetTexture2D(String name, Texture2D def = null)
        {
            return Managers.GetTexture2D(name, def);
        }
        public static Sprite GetSprite(String name, Sprite def = null)
        {
            return Managers.GetSprite(name, def);
        }
        public static Sprite GetSprite(String name, Rect rect, Sprite def = null)
        {
            return Managers.GetSprite(name, rect, def);
        }
        public static Sprite[] GetSprites(String name)
        {
            return Managers.GetSprites(name);
        }
        #endregion


    }
    /// <summary>
    /// A loaded value plus where it came from: IsSys for asset Resources folders, IsLocal for a
    /// language folder, IsScreen for an orientation folder. Save uses these flags to choose the
    /// output file.
    /// </summary>
    public class ResourceInfo : KeyValue<String, String>
    {
        public ResourceInfo(String key, String value)
            : base(key, value)
        {
            // Defaults to a non-sys value that counts as both language- and orientation-dependent.
            IsSys = false;
            IsLocal = true;
            IsScreen = true;
        }

        public bool IsSys { get; set; }
        public bool IsLocal { get; set; }
        public bool IsScreen { get; set; }

        /// <summary>
        /// With a null copy the value stays null and all three flags stay false.
        /// </summary>
        public ResourceInfo(String key, ResourceInfo copy)
            : base(key, null)
        {
            if (copy == null)
            {
                return;
            }
            this.Value = copy.Value;
            this.IsSys = copy.IsSys;
            IsLocal = copy.IsLocal;
            IsScreen = copy.IsScreen;
        }
        /// <summary>
        /// Runs the two-argument constructor first, then replaces its default flags.
        /// </summary>
        public ResourceInfo(String key, String value, bool sys, bool local, bool screen)
            : this(key, value)
        {
            IsLocal = local;
            IsScreen = screen;
            IsSys = sys;
        }
        /// <summary>
        /// A null or empty newKey keeps this key.
        /// </summary>
        public ResourceInfo Clone(String newKey = "")
        {
            return new ResourceInfo(String.IsNullOrEmpty(newKey) ? this.Key : newKey, this);
        }
    }
    /// <summary>
    /// One candidate file location, with the language and orientation it belongs to.
    /// </summary>
    public class ResourcePath
    {
        public ResourcePath(TelvelixPath path, bool isSys, String lang, String Screen)
        {
            this.Path = path;
            this.IsSys = isSys;
            this.Lang = lang;
            this.Screen = Screen;
            // IsLocal and IsScreen only record whether a language or orientation suffix was given.
            this.IsLocal = !String.IsNullOrEmpty(lang);
            this.IsScreen = !String.IsNullOrEmpty(Screen);
        }
        public String Lang { get; private set; }
        public String Screen { get; private set; }
        public bool IsSys { get; private set; }
        public bool IsLocal { get; private set; }
        public bool IsScreen { get; private set; }
        public TelvelixPath Path { get; private set; }

        /// <summary>
        /// Returns the same list so PathOf can chain additions.
        /// </summary>
        public List<ResourcePath> AddTo(List<ResourcePath> list)
        {
            list.Add(this);
            return list;
        }
    }

    /// <summary>
    /// Can be use ResourceManager.Current to get a string values of static resource.
    /// </summary>
    [ExecuteInEditMode]
    public class ResourceManager
    {
        /// <summary>
        /// Components registered through onAwake; the Managers setter moves them to a replacing
        /// manager.
        /// </summary>
        public readonly List<TelvelixResource> Components = new List<TelvelixResource>();
        /// <summary>
        /// Keyed by value name; filled by LoadValues and written out by Save.
        /// </summary>
        public readonly TelvelixMap<String, ResourceInfo> Values = new TelvelixMap<String, ResourceInfo>(true, true);
        /// <summary>
        /// Setting ScreenOrientation here also changes the device's Screen.orientation when it
        /// differs, even if this manager never becomes current; Load then reads the value files.
        /// </summary>
        internal ResourceManager(Local local, ScreenOrientation orientation)
        {
            Local = local;
            ScreenOrientation = orientation;
            Load();
        }

        /// <summary>
        /// True only for the manager Managers currently returns.
        /// </summary>
        public bool IsCurrent { get { return this.Equals(TelvelixResource.Managers); } }
        public Local Local { get; private set; }
        /// <summary>
        /// Buckets ScreenDpi into density classes: up to 120 ldpi, 160 mdpi, 240 hdpi, 320 xhdpi,
        /// 480 xxhdpi, above that xxxhdpi. E.g. 401 dpi gives xxhdpi, and an unreported dpi falls
        /// back to 240, giving hdpi.
        /// </summary>
        public TelvelixScreenSize ScreenSize
        {
            get
            {
                if (this.ScreenDpi <= 120)
                {
                    return TelvelixScreenSize.ldpi;
                }
                else if (this.ScreenDpi <= 160)
                {
                    return TelvelixScreenSize.mdpi;
                }
                else if (this.ScreenDpi <= 240)
                {
                    return TelvelixScreenSize.hdpi;
                }
                else if (this.ScreenDpi <= 320)
                {
                    return TelvelixScreenSize.xhdpi;
                }
                else if (this.ScreenDpi <= 480)
                {
                    return TelvelixScreenSize.xxhdpi;
                }
                else
                {
                    return TelvelixScreenSize.xxxhdpi;
                }
            }
        }
        /// <summary>
        /// The orientation this manager was created with; it never changes after construction.
        /// </summary>
        private ScreenOrientation m_ScreenOrientation;
        public ScreenOrientation ScreenOrientation
        {
            get
            {
                // The orientation this manager was made for; NameOf reads the actual screen size
                // for AutoRotation or Unknown.
                return m_ScreenOrientation;
            }
            // Pushes the orientation to the device as well as storing it.
            private set
            {
                m_ScreenOrientation = value;
                if (Screen.orientation != value)
                {
                    Screen.orientation = value;
                }
            }
        }
        /// <summary>
        /// Gives "land" or "port", the suffix PathOf and Save use for folder names.
        /// </summary>
        public String ScreenOrientationName { get { return TelvelixResource.NameOf(this.ScreenOrientation); } }
        /// <summary>
        /// Is Actual Screen Dpi
        /// </summary>
        public float ScreenDpi { get { var dpi = Screen.dpi; return dpi > 25 && dpi < 1000 ? dpi : 240; } }
        /// <summary>
        /// Is Actual Screen Inch
        /// </summary>
        public float ScreenInch
        {
            // Diagonal in inches from pixel size and the raw Screen.dpi, not the clamped
            // ScreenDpi, e.g. 1920x1080 at 440 dpi gives sqrt(4852800) / 440, about 5.0.
            get
            {
                var w = Screen.width;
                var h = Screen.height;
                return (float)Math.Sqrt((w * w) + (h * h)) / Screen.dpi;
            }
        }
        /// <summary>
        /// Same object as TelvelixResource.Managers.
        /// </summary>
        public static ResourceManager Current
        {
            get
            {
                return TelvelixResource.Managers;
            }
        }

        #region Load

        /// <summary>
        /// Lists candidate files from general to specific. For each asset folder kind in use
        /// ("type-sys", then plain "type") it adds the base folder, then "-lang", "-screen" and
        /// "-lang-screen" variants, and then the same four under the data folder. E.g. "lang",
        /// "value", "en", "land" with all flags gives lang-sys/value, lang-sys-en/value,
        /// lang-sys-land/value, lang-sys-en-land/value, then the four plain lang folders, then the
        /// four data folders.
        /// </summary>
        public static List<ResourcePath> PathOf(String type, String name, String lang,
            String screenOrientaion, bool isSys, bool isBuildIn, bool isStorage,
            List<ResourcePath> list = null)//include screenOrientaion ,rang alternatives
        {
            if (list == null)
            {
                list = new List<ResourcePath>();
            }
            var isLang = !String.IsNullOrEmpty(lang);
            // Only "port" and "land" produce orientation folders; any other name drops those
            // variants.
            var isScreen = screenOrientaion == "port" || screenOrientaion == "land";

            var sys = isSys ? "-sys" : String.Empty;
            // The passed lang and orientation become "-" suffixes, and those suffixed strings are
            // what each ResourcePath stores.
            lang = isLang ? "-" + lang : String.Empty;
            screenOrientaion = isScreen ? "-" + screenOrientaion : String.Empty;

            // An empty entry is skipped below, so isSys false drops the "-sys" folders and
            // isBuildIn false drops the plain asset folders. Both asset kinds are marked sys in
            // their ResourcePath.
            var pathType = new String[] { isSys ? (type + sys) : String.Empty, isBuildIn ? (type) : String.Empty };

            foreach (var pt in pathType)
            {
                if (!String.IsNullOrEmpty(pt))
                {
                    list = new ResourcePath(TelvelixPath.FromAssetResources(pt).Add(name), true, String.Empty, String.Empty).AddTo(list);
                    if (isLang)
                    {
                        list = new ResourcePath(TelvelixPath.FromAssetResources(pt + lang).Add(name), true, lang, String.Empty).AddTo(list);
                    }
                    if (isScreen)
                    {
                        list = new ResourcePath(TelvelixPath.FromAssetResources(pt + screenOrientaion).Add(name), true, String.Empty, screenOrientaion).AddTo(list);
                    }
                    if (isLang && isScreen)
                    {
                        list = new ResourcePath(TelvelixPath.FromAssetResources(pt + lang + screenOrientaion).Add(name), true, lang, screenOrientaion).AddTo(list);
                    }
                }
            }
            // Data-folder paths are the only ones marked non-sys.
            if (isStorage)
            {
                list = new ResourcePath(TelvelixPath.FromData(type).Add(name), false, String.Empty, String.Empty).AddTo(list);
                if (isLang)
                {
                    list = new ResourcePath(TelvelixPath.FromData(type + lang).Add(name), false, lang, String.Empty).AddTo(list);
                }
                if (isScreen)
                {
                    list = new ResourcePath(TelvelixPath.FromData(type + screenOrientaion).Add(name), false, String.Empty, screenOrientaion).AddTo(list);
                }
                if (isLang && isScreen)
                {
                    list = new ResourcePath(TelvelixPath.FromData(type + lang + screenOrientaion).Add(name), false, lang, screenOrientaion).AddTo(list);
                }
            }
            return list;
        }
        public delegate void OnPathCallback(TelvelixPath path, bool sys, String local, String screen);
        /// <summary>
        /// Appends the path, invokes the callback when one is given, and returns the list for
        /// chaining.
        /// </summary>
        private static List<TelvelixPath> _InvokeLoadCallback(TelvelixPath path, OnPathCallback callback, List<TelvelixPath> list, bool sys, String local, String screen)
        {
            list.Add(path);
            if (callback != null) callback.Invoke(path, sys, local, screen);
            return list;
        }

        public static ResourceManager From(SystemLanguage local, ScreenOrientation orientation)
        {
            return From(Telvelix.Local.From(local), orientation);
        }
        public static ResourceManager From(String lang, ScreenOrientation orientation)
        {
            return From(Telvelix.Local.From(lang, Telvelix.Local.English), orientation);
        }
        /// <summary>
        /// Returns the current manager whenever the language matches, ignoring the orientation
        /// argument; otherwise builds a new manager, which loads its files and sets the device
        /// orientation.
        /// </summary>
        public static ResourceManager From(Local local, ScreenOrientation orientation)
        {
            if (TelvelixResource.Managers.Local == local)
            {
                return TelvelixResource.Managers;
            }
            return new ResourceManager(local, orientation);
        }
        /// <summary>
        /// Fills in this manager's language code and orientation name.
        /// </summary>
        public List<ResourcePath> PathOf(String type, String name, bool isSys, bool isBuildIn, bool isStorage)
        {
            return PathOf(type, name, Local.LanguageCode,
                ScreenOrientationName, isSys, isBuildIn, isStorage);
        }
        /// <summary>
        /// Reads every lang value file in PathOf order into an emptied Values. Later files override
        /// earlier ones, so more specific folders win, except that LoadValues keeps sys values
        /// against data-folder ones. Paths that return empty text are skipped by LoadValues.
        /// </summary>
        public void Load()//user can run this for update res.values
        {
            Values.Clear();
            var lst = PathOf(TelvelixResource.RES_LANG, "value", true, true, true);

            foreach (var rp in lst)
            {
                LoadValues(rp.Path.LoadText(String.Empty), rp.IsSys, rp.IsLocal, rp.IsScreen);
            }
        }
        public void LoadValues(String data, bool sys, bool local, bool screen)
        {
            if (String.IsNullOrEmpty(data))
            {
                return;
            }

            // Splits the text into key=value lines on CRLF, passing WordCase.Upper to the decoder.
            var map = TelvelixEncoding.DecodeLines(data, new TelvelixMap<String, String>(true, true), "=", "\r\n", "\\r\\n", WordCase.Upper);
            for (var i = 0; i < map.Count; i++)
            {
                var kv = map.GetKeyValueAt(i);
                // A key not yet present gets a new ResourceInfo, whose IsSys is false, so it is
                // always accepted below.
                var value = Values.GetValue(kv.Key, new ResourceInfo(kv.Key, kv.Value));
                // E.g. TITLE read from lang-sys-en and then from the data folder's lang-en keeps
                // the sys value; a sys file overwrites anything earlier.
                if (value.IsSys && !sys) //use system value first
                {
                    continue;
                }
                // The flags move to the latest source, which is what Save later uses to pick the
                // output file.
                value.Value = kv.Value;
                value.IsSys = sys;
                value.IsLocal = local;
                value.IsScreen = screen;
                Values.Add(value.Key, value);
            }
        }

        #endregion

        #region Fetch
        #region strings

        /// <summary>
        /// A null or empty name, or a missing key, returns def untouched, with no prefix, suffix,
        /// case or format. A present but empty value is replaced by def and then decorated.
        /// </summary>
        public String GetString(String name, String def = "", String preFix = "", String endFix = "", WordCase valueCase = WordCase.None, object[] format = null)
        {
            if (String.IsNullOrEmpty(name)) return def;
            var r = Values.GetValue(name);
            if (r == null)
            {
                return def;
            }
            var val = (!String.IsNullOrEmpty(r.Value)) ? r.Value : def;
            val = preFix + val + endFix;
            // Case is applied before String.Format, so format arguments keep their own case: "Hi
            // {0}" with Upper and "bob" gives "HI bob". A malformed placeholder makes
            // String.Format throw, which is not caught here.
            switch (valueCase)
            {
                case WordCase.None: break;
                case WordCase.Lower: val = val.ToLower(); break;
                case WordCase.Upper: val = val.ToUpper(); break;
                case WordCase.Wrap: val = TelvelixEncoding.ToWordWrap(val); break;
            }
            if (format != null)
            {
                val = String.Format(val, format);
            }
            return val;
        }
        /// <summary>
        /// The default is passed as text so a missing key parses back to def; unparsable or
        /// overflowing text also returns def. Int32.Parse here uses the current culture.
        /// </summary>
        public int GetInt(String name, int def = 0)
        {
            try
            {
                return Int32.Parse(GetString(name, def.ToString()));
            }
            catch { }
            return def;
        }
        /// <summary>
        /// Both the default text and the parse use the invariant culture, so "3.5" reads as 3.5
        /// whatever the device locale.
        /// </summary>
        public float GetFloat(String name, float def = 0)
        {
            try
            {
                return float.Parse(GetString(name, def.ToString(CultureInfo.InvariantCulture)), CultureInfo.InvariantCulture);
            }
            catch { }
            return def;
        }

        public double GetDouble(String name, double def = 0)
        {
            try
            {
                return Double.Parse(GetString(name, def.ToString(CultureInfo.InvariantCulture)), CultureInfo.InvariantCulture);
            }
            catch { }
            return def;
        }

        public long GetLong(String name, long def = 0)
        {
            try
            {
                return Int64.Parse(GetString(name, def.ToString()));
            }
            catch { }
            return def;
        }

        #endregion
        #region Arrys
        /// <summary>
        /// Expects a bracketed list: the first and last characters are cut, the rest is split on
        /// commas, and items wrapped in double quotes lose them, e.g. [\"a\",b] gives a and b.
        /// Splitting ignores quotes, so a comma inside a quoted item splits it; spaces after commas
        /// are kept, so a quoted item after ", " keeps its quotes.
        /// </summary>
        public String[] GetStringArray(String name, String[] def)
        {
            // Passing null as the default makes a missing key return def below.
            var arrayStr = GetString(name, null);
            if (!String.IsNullOrEmpty(arrayStr))
            {
                arrayStr = arrayStr.Substring(1, arrayStr.Length - 2);
                // "[]" leaves an empty string, which splits into one empty item.
                var array = arrayStr.Split(',');
                for (var i = 0; i < array.Length; i++)
                {
                    var str = array[i];
                    if (str.StartsWith("\"") && str.EndsWith("\"")) array[i] = str.Substring(1, str.Length - 2);
                }
                return array;
            }
            return def;
        }
        public String[] GetStringArray(String name)
        {
            return GetStringArray(name, new String[] { });
        }

        /// <summary>
        /// A missing key gives def, but each unparsable item becomes 0 instead of failing the whole
        /// array: "[1,x,3]" gives {1,0,3}, and "[]" gives {0}.
        /// </summary>
        public int[] GetIntArray(String name, int[] def)
        {
            var r = GetStringArray(name, null);
            if (r == null) return def;
            var result = new int[r.Length];
            for (var i = 0; i < result.Length; i++)
            {
                try
                {
                    result[i] = Int32.Parse(r[i]);
                }
                catch (Exception)
                {
                    result[i] = 0;
                }
            }
            return result;
        }
        public int[] GetIntArray(String name)
        {
            return GetIntArray(name, new int[] { });
        }
        /// <summary>
        /// Items are parsed with the invariant culture; failures become 0, as in GetIntArray.
        /// </summary>
        public float[] GetFloatArray(String name, float[] def)
        {
            var r = GetStringArray(name, null);
            if (r == null) return def;
            var result = new float[r.Length];
            for (var i = 0; i < result.Length; i++)
            {
                try
                {
                    result[i] = Single.Parse(r[i], CultureInfo.InvariantCulture);
                }
                catch (Exception)
                {
                    result[i] = 0;
                }
            }
            return result;
        }
        public float[] GetFloatArray(String name)
        {
            return GetFloatArray(name, new float[] { });
        }
        /// <summary>
        /// Same rules as GetIntArray with 64-bit values.
        /// </summary>
        public long[] GetLongArray(String name, long[] def)
        {
            var r = GetStringArray(name, null);
            if (r == null) return def;
            var result = new long[r.Length];
            for (var i = 0; i < result.Length; i++)
            {
                try
                {
                    result[i] = Int64.Parse(r[i]);
                }
                catch (Exception)
                {
                    result[i] = 0;
                }
            }
            return result;
        }
        public long[] GetLongArray(String name)
        {
            return GetLongArray(name, new long[] { });
        }

        /// <summary>
        /// Same rules as GetFloatArray with double values.
        /// </summary>
        public double[] GetDoubleArray(String name, double[] def)
        {
            var r = GetStringArray(name, null);
            if (r == null) return def;
            var result = new double[r.Length];
            for (var i = 0; i < result.Length; i++)
            {
                try
                {
                    result[i] = Double.Parse(r[i], CultureInfo.InvariantCulture);
                }
                catch (Exception)
                {
                    result[i] = 0;
                }
            }
            return result;
        }
        public double[] GetDoubleArray(String name)
        {
            return GetDoubleArray(name, new double[] { });
        }
        #endregion

        #region Texture

        /// <summary>
        /// Searches in two passes. First the "image-sys" asset folders from general to specific,
        /// returning the first hit, so the base sys image wins over a language one. Then the plain
        /// asset and data folders in reverse PathOf order, so the data folder's
        /// language-orientation image is tried first and the plain asset base folder last.
        /// </summary>
        public Texture2D GetTexture2D(String name, Texture2D def = null)
        {
            var lst = PathOf(TelvelixResource.RES_IMAGE, name, true, false, false);
            foreach (var r in lst)
            {
                var tex = r.Path.LoadTexture2D(null);
                // The Unity object test treats a null or destroyed texture as not found.
                if (tex)
                {
                    return tex;
                }
            }

            lst = PathOf(TelvelixResource.RES_IMAGE, name, false, true, true);
            for (var i = lst.Count - 1; i >= 0; i--)
            {
                var tex = lst[i].Path.LoadTexture2D(null);
                if (tex)
                {
                    return tex;
                }
            }

            return def;
        }
        /// <summary>
        /// Wraps the whole texture with a centred pivot; a new Sprite is created on every call.
        /// </summary>
        public Sprite GetSprite(String name, Sprite def = null)
        {
            var tex = GetTexture2D(name, null);
            return tex == null ? def : Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
        }
        /// <summary>
        /// The rect is in the texture's pixel space.
        /// </summary>
        public Sprite GetSprite(String name, Rect rect, Sprite def = null)
        {
            var tex = GetTexture2D(name, null);
            return tex == null ? def : Sprite.Create(tex, rect, new Vector2(0.5f, 0.5f));
        }
        /// <summary>
        /// Same two-pass search as GetTexture2D, returning the first non-empty sprite set, or an
        /// empty array rather than null.
        /// </summary>
        public Sprite[] GetSprites(String name)
        {
            var lst = PathOf(TelvelixResource.RES_IMAGE, name, true, false, false);
            foreach (var r in lst)
            {
                var sps = r.Path.LoadSprites();
                if (sps != null && sps.Length != 0)
                {
                    return sps;
                }
            }
            lst = PathOf(TelvelixResource.RES_IMAGE, name, false, true, true);
            for (var i = lst.Count - 1; i >= 0; i--)
            {
                var sps = lst[i].Path.LoadSprites();
                if (sps != null && sps.Length != 0)
                {
                    return sps;
                }
            }
            return new Sprite[] { };
        }
        #endregion
        #endregion

        #region Save

        private void showEditorSaveDialog(int i, String s)
        {
        }
        /// <summary>
        /// Save Current Language Values
        /// </summary>
        public void Save()
        {
            // One buffer per combination of the three flags, each becoming one file in the
            // matching folder.
            var resSys = new StringBuilder();
            var resSysLocal = new StringBuilder();
            var resSysScreen = new StringBuilder();
            var resSysLocalScreen = new StringBuilder();

            var res = new StringBuilder();
            var resLocal = new StringBuilder();
            var resScreen = new StringBuilder();
            var resLocalScreen = new StringBuilder();

            for (var i = 0; i < Values.Count; i++)
            {
                var info = Values.GetKeyValueAt(i).Value;
                // Each entry becomes one key=value line ending in CRLF, with WordCase.Upper passed
                // to the encoder.
                var line = TelvelixEncoding.EncodeLine(info, "=", WordCase.Upper) + "\r\n";
                if (info.IsSys)
                {
                    if (info.IsLocal && info.IsScreen)
                    {
                        resSysLocalScreen.Append(line);
                        showEditorSaveDialog(i, line);
                    }
                    else if (info.IsLocal)
                    {
                        resSysLocal.Append(line);
                        showEditorSaveDialog(i, line);
                    }
                    else if (info.IsScreen)
                    {
                        resSysScreen.Append(line);
                        showEditorSaveDialog(i, line);
                    }
                    else
                    {
                        resSys.Append(line);
                    }

                }
                else
                {
                    if (info.IsLocal && info.IsScreen)
                    {
                        resLocalScreen.Append(line);
                        showEditorSaveDialog(i, line);
                    }
                    else if (info.IsLocal)
                    {
                        resLocal.Append(line);
                        showEditorSaveDialog(i, line);
                    }
                    else if (info.IsScreen)
                    {
                        resScreen.Append(line);
                        showEditorSaveDialog(i, line);
                    }
                    else
                    {
                        res.Append(line);
                    }

                }
            }

            // An Unknown language has no code to put in a folder name.
            var cc = Local == Telvelix.Local.Unknown ? String.Empty : Local.LanguageCode;

            //local merge local-screen
            //screen merge
            if (String.IsNullOrEmpty(cc))
            {
                // Without a language code, language-dependent lines are appended to the
                // non-language buffer of the same sys and orientation kind, e.g. resLocalScreen
                // joins resScreen, so nothing is written to a folder name missing its code.
                if (resSysLocalScreen.Length > 0)
                {
                    resSysScreen.Append("\r\n" + resSysLocalScreen.ToString());
                    resSysLocalScreen = new StringBuilder();
                }
                if (resSysLocal.Length > 0)
                {
                    resSys.Append("\r\n" + resSysLocal.ToString());
                    resSysLocal = new StringBuilder();
                }
                if (resLocalScreen.Length > 0)
                {
                    resScreen.Append("\r\n" + resLocalScreen.ToString());
                    resLocalScreen = new StringBuilder();
                }
                if (resLocal.Length > 0)
                {
                    res.Append("\r\n" + resLocal.ToString());
                    resLocal = new StringBuilder();
                }
            }

            // In the editor values go to the Resources folder; at runtime they go to the data
            // folder, since Resources is read-only in a build. Each goes to the folder and name
            // that PathOf gives Load, e.g. "lang-sys-en/value.txt" or, stored, "lang-en/value".
            var pth = UnityEngine.Application.isEditor ? TelvelixPath.FromAssetResources(String.Empty) : TelvelixPath.FromData(String.Empty);
            // Folder names start with the lang type, matching what Load asks PathOf for.
            var lang = TelvelixResource.RES_LANG;
            var value = "/value" + (UnityEngine.Application.isEditor ? TelvelixResource.RES_VALUE_EXTENSION : String.Empty);

            //editor save sys, screen is {name of port and land}
            if (UnityEngine.Application.isEditor)
            {
                // Sys buffers are written only in the editor; at runtime they are not saved. E.g.
                // cc "en" with "land" writes lang-sys-en-land/value.txt.
                if (resSysLocalScreen.Length > 0)
                {
                    pth.Clone(lang + "-sys-" + cc + "-" + ScreenOrientationName + value).Write(resSysLocalScreen.ToString());
                }
                if (resSysLocal.Length > 0)
                {
                    pth.Clone(lang + "-sys-" + cc + value).Write(resSysLocal.ToString());
                }
                if (resSysScreen.Length > 0)
                {
                    pth.Clone(lang + "-sys-" + ScreenOrientationName + value).Write(resSysScreen.ToString());
                }
                if (resSys.Length > 0)
                {
                    pth.Clone(lang + "-sys" + value).Write(resSys.ToString());
                }

            }

            // When saved in the editor these land in plain Resources folders, which PathOf marks
            // as sys, so after a reload they come back with IsSys true.
            if (resLocalScreen.Length > 0)
            {
                pth.Clone(lang + "-" + cc + "-" + ScreenOrientationName + value).Write(resLocalScreen.ToString());
            }
            if (resLocal.Length > 0)
            {
                pth.Clone(lang + "-" + cc + value).Write(resLocal.ToString());
            }
            if (resScreen.Length > 0)
            {
                pth.Clone(lang + "-" + ScreenOrientationName + value).Write(resScreen.ToString());
            }
            if (res.Length > 0)
            {
                pth.Clone(lang + value).Write(res.ToString());
            }
        }
        #endregion
        #region Delete
        /// <summary>
        /// Delete  Current Language Values
        /// </summary>
        public void Delete()
        {
            // Deletes every sys, asset and data value file PathOf lists for this language and
            // orientation, then empties Values without reloading; an Unknown language covers only
            // the folders without a code.
            var cc = Local == Telvelix.Local.Unknown ? String.Empty : Local.LanguageCode;
            var lst = PathOf(TelvelixResource.RES_LANG, "value", cc, ScreenOrientationName, true, true, true, null);
            foreach (var pth in lst)
            {
                pth.Path.DeleteFile();
            }
            Values.Clear();
        }
        #endregion




    }

}
