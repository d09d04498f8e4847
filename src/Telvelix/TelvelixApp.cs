namespace Telvelix {
    using System.Threading;
    using UnityEngine;
    using UnityEngine.UI;
    using UnityEngine.Networking;
    using System.Collections;
    using System.Collections.Generic;
    using System;

    using Dialog;

    [ExecuteInEditMode]
    [AddComponentMenu ("Telvelix/TelvelixApp")]
    public abstract class TelvelixApp: TelvelixComponent {

        public static string PREFS_SOUND = "sound";

        public CanvasScaler CanvasScaler;

        private AudioSource m_BackgroundSound;

        [Inspector ("Dialogs")]
        public ModelDialog dlgAlert;

        [Inspector ("Dialogs")]
        public ModelDialog dlgQuitApp;

        [SerializeField] TelvelixWebServer m_WebServer;

        [Inspector ("Dialogs"), SerializeField]
        public TelvelixDialog dlgLoading;


        #region Properties


        /// <summary>
        /// Get the instance.
        /// </summary>
        /// <value>The instance.</value>
        public static TelvelixApp Instance {
            get; private set;
        }

        /// <summary>
        /// Gets the instance.
        /// </summary>
        /// <returns>The instance.</returns>
        /// <typeparam name="T">The 1st type parameter.</typeparam>
        public static T GetInstance<T> () where T: TelvelixApp {
            return Instance as T;
        }


        [Inspector ("Market")]
        public string marketAppId;
        
        [Inspector ("Market")] 
        public string marketDevId = "SamplePublisher";



        bool m_EnableSound = true;
        public virtual bool EnableSound {
            get {
                return m_EnableSound;
            }

            set {
                // Prefs are written and the hook fired only on an actual change.
                if (m_EnableSound != value) {
                    m_EnableSound = value;
                    TelvelixPrefs.Default.SetInt (PREFS_SOUND, m_EnableSound ? 1 : 0);
                    OnEnableSoundChanged ();
                }
            }
        }

        /// <summary>
        /// Switchs the sound.
        /// </summary>
        public void SwitchSound () {
            EnableSound = !EnableSound;
        }

        protected virtual void OnEnableSoundChanged () { }


        /// <summary>
        /// Gets a value indicating whether this instance is app setting loaded.
        /// </summary>
        /// <value><c>true</c> if this instance is app setting loaded; otherwise, <c>false</c>.</value>
        public bool IsAppSettingLoaded { get; private set; }

        /// <summary>
        /// Gets the app setting.
        /// </summary>
        /// <value>The app setting.</value>
        public JSONObject AppSetting { get; internal set; }

        /// <summary>
        /// Gets or sets the scale factor.
        /// </summary>
        /// <value>The scale factor.</value>
        public float ScaleFactor {
            get { return CanvasScaler ? CanvasScaler.scaleFactor : 1f; }
            set { if (CanvasScaler) { CanvasScaler.scaleFactor = value; } }
        }

        /// <summary>
        /// Gets or sets the background sound.
        /// </summary>
        /// <value>The background sound.</value>
        public AudioSource BackgroundSound {
            get {
                return m_BackgroundSound;
            }
            set {
                // Assigning a new source stops the old one; assigning null just stops playback.
                if (m_BackgroundSound != value) {
                    if (m_BackgroundSound) { m_BackgroundSound.Stop (); }
                    m_BackgroundSound = value;
                    if (m_BackgroundSound) {
                        m_BackgroundSound.loop = true;
                        m_BackgroundSound.Play ();
                    }
                } else if (m_BackgroundSound) {
                    if (!m_BackgroundSound.isPlaying) {
                        m_BackgroundSound.loop = true;
                        m_BackgroundSound.Play ();
                    }
                }
            }
        }


        /// <summary>
        /// Gets the main thread identifier.
        /// </summary>
        /// <value>The main thread identifier.</value>
        public static int MainThreadId { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this instance is on main thread.
        /// </summary>
        /// <value><c>true</c> if this instance is on main thread; otherwise, <c>false</c>.</value>
        public static bool IsOnMainThread { get { return Thread.CurrentThread.ManagedThreadId == MainThreadId; } }

        public TelvelixAppState State { get; private set; }

        #endregion

        #region Event Function


        internal override void _Awake () {
            // The first instance to wake becomes Instance; any later copy has its whole GameObject
            // destroyed.
            if (Instance == null) {
                Instance = this;
            } else if (Instance != this) {
                Destroy (gameObject);
            }
            // DontDestroyOnLoad is only valid in play mode; the component also runs in the editor
            // because of ExecuteInEditMode.
            if (Application.isPlaying) { DontDestroyOnLoad (gameObject); }
            // Awake runs on Unity's main thread, so this id is the reference that IsOnMainThread
            // compares against.
            MainThreadId = Thread.CurrentThread.ManagedThreadId;
            base._Awake ();
        }

        internal override void _Start () {
            // State stays Starting for the whole of base._Start, so a back press during startup
            // quits at once rather than pausing.
            State = TelvelixAppState.Starting;
            base._Start ();
            State = TelvelixAppState.Running;
            // Sets the field directly rather than through EnableSound, so loading the saved value
            // neither writes it back to prefs nor fires the change hook twice.
            m_EnableSound = TelvelixPrefs.Default.GetInt (PREFS_SOUND, 1) == 1;
            OnEnableSoundChanged();
        }


        internal override void _Update () {
            // Drains the queue completely, so actions queued by other actions during the drain
            // still run in this same frame. Other threads enqueue too, so the queue is touched
            // only under its lock; the action runs outside it.
            while (m_ExecuteCoroutineOnMainThread.Count > 0) {
                Action action;
                lock (m_ExecuteCoroutineOnMainThread) { action = m_ExecuteCoroutineOnMainThread.Dequeue (); }
                action ();
            }
            base._Update ();
        }

        void OnApplicationPause (bool pause) {
            if (pause) { Pause (); } else { Resume (); }
        }

        void OnApplicationQuit () {
            TelvelixPrefs.Default.Save ();
        }

        void OnDestroy () { }



        #endregion


        public void Pause () {
            if (State == TelvelixAppState.Pausing || !Application.isPlaying) { return; }
            State = TelvelixAppState.Pausing;
            OnPause ();
        }

        protected abstract void OnPause ();

        public void Resume () {
            if (State == TelvelixAppState.Running || !Application.isPlaying) { return; }
            // OnResume runs while State is still not Running, so overrides can tell they are
            // resuming.
            OnResume ();
            State = TelvelixAppState.Running;
        }

        protected abstract void OnResume ();


        public void Close (bool foreClose) {
            // Pauses first so OnPause always runs before closing; Pause itself returns early when
            // already pausing.
            if (State != TelvelixAppState.Pausing || !Application.isPlaying) { Pause (); }
            // Falls back to the alert dialog when no quit dialog is set; with neither, the app
            // quits without confirmation.
            ModelDialog dlg = dlgQuitApp ? dlgQuitApp : dlgAlert;
            State = TelvelixAppState.Closing;
            if (foreClose || dlg == null) {
                // Clearing the property stops the current music before OnClose and Quit run.
                BackgroundSound = null;
                OnClose ();
                Application.Quit ();
            } else {
                dlg.Show ();
            }
        }


        public void Close_QuitGameDialog () {
            ModelDialog dlg = dlgQuitApp ? dlgQuitApp : dlgAlert;
            if (dlg != null) {
                dlg.Close ();
                // Cancelling the quit dialog returns to Pausing, so the next back press opens the
                // dialog again.
                State = TelvelixAppState.Pausing;
            }
        }

        protected abstract void OnClose ();

        protected override void onAwake () { }

        protected override void onStart () {
            if (CanvasScaler && Application.isMobilePlatform) {
                // Treats 160 dpi as scale 1; a 320 dpi screen gives 2 and a 480 dpi screen gives
                // 3.
                ScaleFactor = Screen.dpi / 160f;
            }
            SetMute (BackgroundSound, !EnableSound);

            // Overwrites any value set in the inspector with the bundle identifier at start.
            marketAppId = Application.bundleIdentifier;
            AppSetting = new JSONObject ();
            IsAppSettingLoaded = false;
            OnAppSettingLoading ();
        }

        protected override void onUpdate () {
            if (Input.GetKeyUp (KeyCode.Escape)) {
                OnBackPress ();
            }
        }


        /// <summary>
        /// Back press cycles the app state: Running pauses, Pausing opens the quit confirm,
        /// Starting quits without asking, and Closing is ignored so repeated presses do nothing
        /// while the dialog is up.
        /// </summary>
        protected virtual void OnBackPress () {
            switch (State) {
                case TelvelixAppState.Starting:
                    Close (true);
                    break;
                case TelvelixAppState.Pausing:
                    Close (false);
                    break;
                case TelvelixAppState.Running:
                    Pause ();
                    break;
            }
        }

        public TelvelixWebServer WebServer { get { return m_WebServer; } }

        protected virtual void OnAppSettingLoading () {
            WebServer.CreateRequestApi ("setting.php")
                .Post (0, OnAppSettingLoaded);
        }

        protected virtual void OnAppSettingLoaded (TelvelixWebRequest rb, UnityWebRequest wr) {
            // Any failure except 404 posts the same request again with 10; on 404
            // IsAppSettingLoaded stays false for good.
            if (wr.isError) {
                if (wr.responseCode != 404) {
                    rb.Post (10, OnAppSettingLoaded);
                }
            } else {
                // A parse or handler failure is swallowed, so the setting is still marked loaded,
                // keeping the empty object set in onStart.
                try {
                    AppSetting = new JSONObject(wr.downloadHandler.text);
                    WebServer.OnAppSettingChanged (AppSetting);
                } catch (Exception) { }
                IsAppSettingLoaded = true;
            }
        }

        #region Layout


        /// <summary>
        /// Gets or sets the current layout.
        /// </summary>
        /// <value>The current layout.</value>
        public GameObject CurrentLayout { get; protected set; }

        public virtual void SetCurrentLayout (GameObject go, bool hideOldLayout) {
            if (hideOldLayout && CurrentLayout) {
                CurrentLayout.SetActive (false);
            }

            CurrentLayout = go;
            // go must not be null; it is activated unconditionally.
            CurrentLayout.SetActive (true);
        }

        public GameObject ShownLayout { get; protected set; }

        public virtual void ShowLayout (GameObject go, bool shown) {
            if (!go) { return; }
            ShownLayout = shown ? go : null;
            go.SetActive (shown);
            // Showing a layout pauses the app and hiding it resumes it.
            if (shown) { Pause (); } else { Resume (); }
        }


        #endregion

        #region URL

        public virtual void AppInfo () {
            if (!string.IsNullOrEmpty (marketDevId)) {
                Application.OpenURL ("market://search?q=pub:" + marketDevId);
            }
        }

        public virtual void OpenURL_AppInfo () {
            Application.OpenURL ("market://details?id=" + Application.bundleIdentifier);
        }

        public virtual void OpenURL_MoreApp () {
            if (!string.IsNullOrEmpty (marketDevId)) {
                Application.OpenURL ("market://search?q=pub:" + marketDevId);
            }
        }
        #endregion




        static readonly Queue<Action> m_ExecuteCoroutineOnMainThread = new Queue<Action> ();

        /// <summary>
        /// Executes the on main thread.
        /// </summary>
        /// <param name="action">Action.</param>
        public static void ExecuteOnMainThread (Action action) {
            // Queued actions run on the next _Update of the app instance, in the order they were
            // queued. Any thread may call this.
            lock (m_ExecuteCoroutineOnMainThread) { m_ExecuteCoroutineOnMainThread.Enqueue (action); }
        }

        /// <summary>
        /// Start_s the coroutin in main thread.
        /// </summary>
        /// <param name="coroutine">Coroutine.</param>
        public static void Start_CoroutinInMainThread (IEnumerator coroutine) {
            ExecuteOnMainThread (() => Start_Coroutine (coroutine));
        }

        /// <summary>
        /// Start_s the coroutin in main thread.
        /// </summary>
        /// <param name="coroutine">Coroutine.</param>
        /// <param name="delay">Delay.</param>
        public static void Start_CoroutinInMainThread (IEnumerator coroutine, float delay, int loop = 1) {
            ExecuteOnMainThread (() => Start_Coroutine (coroutine, delay, loop));
        }

        /// <summary>
        /// Start_s the coroutin in main thread.
        /// </summary>
        /// <param name="coroutine">Coroutine.</param>
        /// <param name="value">Value.</param>
        /// <param name="delay">Delay.</param>
        public static void Start_CoroutinInMainThread (IEnumerator coroutine, object value, float delay, int loop = 1) {
            ExecuteOnMainThread (() => Start_Coroutine (coroutine, value, delay, loop));
        }

        /// <summary>
        /// Invokes the on main thread.
        /// </summary>
        /// <param name="d">D.</param>
        /// <param name="args">Arguments.</param>
        public static void InvokeOnMainThread (Delegate d, params object[] args) {
            // Arguments are matched to the delegate's parameters at call time through
            // DynamicInvoke.
            ExecuteOnMainThread (() => d.DynamicInvoke (args));
        }

        /// <summary>
        /// Start_s the coroutine.
        /// </summary>
        /// <param name="coroutine">Coroutine.</param>
        public static void Start_Coroutine (IEnumerator coroutine) {
            // Does nothing when there is no app instance; the coroutine is silently dropped.
            if (Instance) {
                Instance.StartCoroutine (coroutine);
            }
        }

        /// <summary>
        /// Start_s the coroutine.
        /// </summary>
        /// <param name="coroutine">Coroutine.</param>
        /// <param name="delay">Delay.</param>
        public static void Start_Coroutine (IEnumerator coroutine, float delay, int loop = 1) {
            if (Instance) {
                Instance.StartCoroutine (coroutine, delay, loop);
            }
        }

        /// <summary>
        /// Start_s the coroutine.
        /// </summary>
        /// <param name="coroutine">Coroutine.</param>
        /// <param name="value">Value.</param>
        /// <param name="delay">Delay.</param>
        public static void Start_Coroutine (IEnumerator coroutine, object value, float delay, int loop = 1) {
            if (Instance) {
                Instance.StartCoroutine (coroutine, value, delay, loop);
            }
        }


        [ContextMenu ("Clear All Prefs")]
        public void ClearAllPrefs () {
            TelvelixPrefs.ClearAll ();
            TelvelixPrefs.SaveAll ();
        }
    }
}
