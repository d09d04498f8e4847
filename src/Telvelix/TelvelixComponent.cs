/*
 * Base MonoBehaviour that passes each Unity lifecycle callback first to an internal hook and then
 * to an overridable on-hook, and gates per-frame work by UpdateMode and a change flag. Start can
 * fill public fields from child paths by reflection, using the same path lookup that backs the
 * cached component getters. The rest is static helpers for path lookup, delayed or repeated
 * coroutines, change-detecting setters, and null-tolerant UI, audio, animation and input calls.
 */
using UnityEngine;
using System.Collections;
using System.Reflection;
using System.Collections.Generic;
using System;
using UnityEngine.UI;
using UnityEngine.SceneManagement;


namespace Telvelix
{
    public abstract class TelvelixComponent : MonoBehaviour
    {
        public virtual UpdateMode UpdateMode { get; set; }
        /// <summary>
        /// Starts true so that UpdateFrameIfChange, and the editor check in Update, run onUpdate on
        /// the first frame.
        /// </summary>
        private bool m_hasChanged = true;
        public bool hasChanged
        {
            get { return m_hasChanged; }
            set
            {
                // Only a real change acts. Setting true under UpdateIfChange calls Update at once,
                // which may run onUpdate and clear the flag, and the flag is then forced back to
                // false so the change is consumed immediately.
                if (m_hasChanged != value)
                {
                    m_hasChanged = value;
                    if (m_hasChanged && UpdateMode == UpdateMode.UpdateIfChange)
                    {
                        Update();
                        m_hasChanged = false;
                    }
                }
            }
        }

        /// <summary>
        /// Unity calls this when an inspector value changes in the editor, so edits mark the
        /// component changed and, under UpdateIfChange, trigger Update right away.
        /// </summary>
        protected void OnValidate()
        {
            this.hasChanged = true;
        }

        protected TelvelixComponent() { }

        /// <summary>
        /// Fallbacks used only when the object has no RectTransform.
        /// </summary>
        private Vector3 m_Size;
        private Vector3 m_Pivot;
        /// <summary>
        /// Reads and writes RectTransform.sizeDelta when one exists, else m_Size; through the
        /// RectTransform z reads as 0 and a written z is discarded, while m_Size keeps all three
        /// components.
        /// </summary>
        public Vector3 Size
        {
            get
            {
                return this.rectTransform ? (Vector3)this.rectTransform.sizeDelta : this.m_Size;
            }
            set
            {
                if (this.rectTransform)
                {
                    this.rectTransform.sizeDelta = value;
                }
                else
                {
                    m_Size = value;
                }
            }
        }
        /// <summary>
        /// Same routing as Size, using RectTransform.pivot, so a written z is lost there too.
        /// </summary>
        public Vector3 Pivot
        {
            get
            {
                return this.rectTransform ? (Vector3)this.rectTransform.pivot : this.m_Pivot;
            }
            set
            {
                if (this.rectTransform)
                {
                    this.rectTransform.pivot = value;
                }
                else
                {
                    this.m_Pivot = value;
                }
            }
        }
        public Vector3 LocalPosistion
        {
            get { return this.transform.localPosition; }
            set { this.transform.localPosition = value; }
        }

        public Vector3 LocalScale
        {
            get { return this.transform.localScale; }
            set { this.transform.localScale = value; }
        }

        public Quaternion LocalRotate
        {
            get { return this.transform.localRotation; }
            set { this.transform.localRotation = value; }
        }

        public Vector3 LocalRotateAngle
        {
            get { return this.transform.localEulerAngles; }
            set { this.transform.localEulerAngles = value; }
        }

        public Vector3 WorldPosition { get { return this.transform.position; } }


        /// <summary>
        /// In every callback the internal underscore hook runs before the on hook, so
        /// assembly-level setup is done before subclass code sees the object.
        /// </summary>
        private void Awake()
        {
            this._Awake();
            this.onAwake();
        }

        /// <summary>
        /// Field binding runs after _Start and before onStart, so onStart can use the bound fields;
        /// it happens only when the class's last GUIAttribute has bind set.
        /// </summary>
        public void Start()
        {
            this._Start();
            Type t = this.GetType();
            object[] attrs = t.GetCustomAttributes(typeof(GUIAttribute), true);
            if (attrs.Length > 0 && (attrs[attrs.Length - 1] as GUIAttribute).bind)
            {
                // Public fields only. The GUIAttribute is read from the field itself, and a
                // GameObject is assigned, so the field must accept a GameObject or SetValue throws.
                FieldInfo[] fis = t.GetFields();
                foreach (var fi in fis)
                {
                    object[] fieldAttrs = fi.GetCustomAttributes(typeof(GUIAttribute), true);
                    if (fieldAttrs.Length > 0)
                    {
                        GUIAttribute ga = fieldAttrs[fieldAttrs.Length - 1] as GUIAttribute;
                        // A field with bind set but an empty path is left alone, since an empty
                        // path would resolve to this object itself.
                        string path = ga.path;
                        if (ga.bind && !string.IsNullOrEmpty(path))
                        {
                            // A path that does not resolve assigns null, overwriting any value set
                            // in the inspector.
                            fi.SetValue(this, this.GetChild(path));
                        }
                    }
                }
            }
            this.onStart();
        }

        /// <summary>
        /// Unity calls this each frame, and the hasChanged setter also calls it directly under
        /// UpdateIfChange.
        /// </summary>
        public void Update()
        {
            // _Update runs before the activity check, so it also runs on direct calls made while
            // the component is inactive.
            this._Update();
            // Outside the editor an inactive or disabled component stops here; in the editor it
            // falls through so changes still refresh.
            if (!this.isActiveAndEnabled)
            {
                if (!Application.isEditor)
                    return;
            }
            // onUpdate runs in the editor whenever a change is pending, every frame under
            // UpdateFrame or under the mode whose value is zero, and under UpdateFrameIfChange
            // only when flagged; for example UpdateFrameIfChange in a player build with hasChanged
            // false skips it.
            if ((Application.isEditor && this.hasChanged) || this.UpdateMode == UpdateMode.UpdateFrame ||
                (this.UpdateMode == UpdateMode.UpdateFrameIfChange && this.hasChanged) ||
                this.UpdateMode == default(UpdateMode))
            {
                this.onUpdate();
                // Clearing through the property does not re-enter Update, since only a set to true
                // triggers it.
                hasChanged = false;
            }
        }

        private void OnDisable()
        {
            this._Disable();
            this.onDisable();
        }

        private void OnEnable()
        {
            this._Enable();
            this.onEnable();
        }

        private void OnDestroy()
        {
            this._Destroy();
            this.onDestroy();
        }


        #region private lifecycle method

        /// <summary>
        /// The first three are internal, so only this assembly can hook in ahead of the on methods;
        /// the last three are protected.
        /// </summary>
        internal virtual void _Awake() { }
        internal virtual void _Start() { }
        internal virtual void _Update() { }
        protected virtual void _Disable() { }
        protected virtual void _Enable() { }
        protected virtual void _Destroy() { }

        #endregion

        #region lifecycle method

        protected virtual void onAwake() { }
        protected virtual void onStart() { }
        protected virtual void onUpdate() { }
        protected virtual void onDisable() { }
        protected virtual void onEnable() { }
        protected virtual void onDestroy() { }

        #endregion


        /// <summary>
        /// Reads the static instance on every access; it is not cached.
        /// </summary>
        public TelvelixApp App
        {
            get { return TelvelixApp.Instance; }
        }


        /// <summary>
        /// Each of these getters caches the first non-null lookup on this object's own GameObject;
        /// a null or destroyed result is looked up again on the next access.
        /// </summary>
        public Animator animation
        {
            get
            {
                return this.GetComponent<Animator>(ref this.m_animator, true);
            }
        }
        Animator m_animator;

        public RectTransform rectTransform
        {
            get
            {
                return this.GetComponent<RectTransform>(ref this._rectTransform, true);
            }
        }
        RectTransform _rectTransform;

        public TelvelixTransform telvelixTransform
        {
            get
            {
                return this.GetComponent<TelvelixTransform>(ref this._telvelixTransform, true);
            }
        }
        TelvelixTransform _telvelixTransform;

        public Rigidbody rigidbody
        {
            get
            {
                return this.GetComponent<Rigidbody>(ref this._rigidBody, true);
            }
        }
        Rigidbody _rigidBody;


        public Rigidbody2D rigidbody2D
        {
            get
            {
                return this.GetComponent<Rigidbody2D>(ref this._rigidbody2D, true);
            }
        }
        Rigidbody2D _rigidbody2D;


        public Renderer renderer
        {
            get
            {
                return this.GetComponent<Renderer>(ref this._renderer, true);
            }
        }
        Renderer _renderer;

        public Collider2D collider2D
        {
            get
            {
                return this.GetComponent<Collider2D>(ref this._collider2D, true);
            }
        }
        Collider2D _collider2D;

        /// <summary>
        /// Checks direct children only, in sibling order, and returns the first whose name matches
        /// exactly, or null if none does.
        /// </summary>
        static Transform _findChild(GameObject g, string name)
        {
            Transform t = g.transform;
            int n = t.childCount;
            for (int i = 0; i < n; ++i)
            {
                GameObject go = t.GetChild(i).gameObject;
                if (go.name == name)
                {
                    return go.transform;
                }
            }
            return null;
        }

        /// <summary>
        /// Walks the path one segment at a time from gameObject: '..' moves to the parent and any
        /// other segment picks a direct child by name. For example, "Panel/Button" from Root
        /// returns Root/Panel/Button, while "" returns gameObject itself.
        /// </summary>
        public static GameObject GetChild(GameObject gameObject, string path, bool includeInactive = true)
        {
            if (string.IsNullOrEmpty(path)) { return gameObject; }

            GameObject cur = gameObject;
            // Empty entries are dropped, so "a//b/" equals "a/b" and a path made only of slashes
            // has no segments.
            string[] ary = path.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            var n = ary.Length;
            int i = 0;
            for (; i < n; ++i)
            {
                string subpath = ary[i];
                // '..' above the root yields a null parent and ends the lookup with null.
                Transform trans = subpath == ".." ? cur.transform.parent : _findChild(cur, subpath);
                if (trans)
                {
                    cur = trans.gameObject;
                    continue;
                }
                else
                    return null;
            }

            // A non-empty path that ends where it began, such as "/" or "Child/..", returns null
            // instead of the start object.
            if (cur == gameObject) { return null; }

            // Only the final object is tested against includeInactive; inactive objects along the
            // way are still walked.
            if (!includeInactive && !cur.activeInHierarchy)
            {
                return null;
            }

            return cur;
        }

        /// <summary>
        /// Returns default(T) when the path does not resolve.
        /// </summary>
        public static T GetComponent<T>(GameObject go, string path, bool includeInactive = true)
        {
            GameObject target = GetChild(go, path, includeInactive);
            return target ? target.GetComponent<T>() : default(T);
        }

        /// <summary>
        /// Fills refValue only while it is null or destroyed, so later calls reuse the cached
        /// component without searching again.
        /// </summary>
        public static T GetComponent<T>(GameObject go, string path, ref T refValue, bool includeInactive = true) where T : Component
        {
            if (!refValue)
            { refValue = GetComponent<T>(go, path, includeInactive); }

            return refValue;
        }

        /// <summary>
        /// Same caching as the component overloads, for a child GameObject.
        /// </summary>
        public GameObject GetChild(string path, ref GameObject refValue, bool includeInactive = true)
        {
            if (!refValue)
            {
                refValue = this.GetChild(path, includeInactive);
            }
            return refValue;
        }

        public GameObject GetChild(string path, bool includeInactive = true) { return GetChild(this.gameObject, path, includeInactive); }

        public T GetComponent<T>(string path, bool includeInactive = true) where T : Component { return GetComponent<T>(this.gameObject, path, includeInactive); }

        public T GetComponent<T>(string path, ref T refValue, bool includeInactive = true) where T : Component
        {
            if (!refValue)
            { refValue = this.GetComponent<T>(path, includeInactive); }

            return refValue;
        }

        /// <summary>
        /// An empty path targets this GameObject, so this is the cached own-component lookup that
        /// the getters above use.
        /// </summary>
        public T GetComponent<T>(ref T refValue, bool includeInactive = true) where T : Component
        {
            if (!refValue)
            { refValue = this.GetComponent<T>(string.Empty, includeInactive); }

            return refValue;
        }

        /// <summary>
        /// Produces, for example, "[Telvelix.MyView] Root (Instance ID= 1234)".
        /// </summary>
        public override string ToString() { return string.Format("[{0}] {1} (Instance ID= {2})", GetType().FullName, name, GetInstanceID()); }



        /// <summary>
        /// Passes null as the value, which DelayCoroutine stores alongside the enumerator.
        /// </summary>
        public void StartCoroutine(IEnumerator coroutine, float delay, int loop = 1)
        {
            StartCoroutine(coroutine, null, delay, loop);
        }

        /// <summary>
        /// Waits delay seconds (none if delay ≤ 0), then starts the given enumerator loop times,
        /// waiting for each to finish and resetting it before the next; loop ≤ 0 starts nothing.
        /// An iterator method's enumerator cannot be reset, so give it loop 1.
        /// </summary>
        public void StartCoroutine(IEnumerator coroutine, object value, float delay, int loop = 1)
        {
            base.StartCoroutine(DelayCoroutineFunc(new DelayCoroutine(coroutine, value, delay, loop)));
        }

        /// <summary>
        /// Runs as the outer coroutine; the first pass of the loop starts straight after the wait,
        /// or in the same frame when delay is 0 or less.
        /// </summary>
        private IEnumerator DelayCoroutineFunc(DelayCoroutine dc)
        {
            if (dc.delay > 0f)
            {
                yield return new WaitForSeconds(dc.delay);
            }
            for (int i = 0; i < dc.loop; i++)
            {
                if (i > 0) dc.callback.Reset();
                yield return StartCoroutine(dc.callback);
            }
        }
        /// <summary>
        /// Bundles the arguments so that one value carries them into the iterator.
        /// </summary>
        private struct DelayCoroutine
        {
            public IEnumerator callback;
            public object value;
            public float delay;
            public int loop;
            public DelayCoroutine(IEnumerator callback, object args, float delay, int loop)
            {
                this.callback = callback;
                this.value = args;
                this.delay = delay;
                this.loop = loop;
            }
        }

        /// <summary>
        /// Changes only the alpha channel and keeps the rest of the image colour.
        /// </summary>
        public static void SetAlpha(Image img, float a)
        {
            if (img)
            {
                Color c = img.color;
                c.a = a;
                img.color = c;
            }
        }

        /// <summary>
        /// Compares each channel with exact float equality and returns true only when it assigned,
        /// so callers can react only to real changes.
        /// </summary>
        public static bool SetColor(ref Color currentValue, Color newValue)
        {
            if (currentValue.r == newValue.r && currentValue.g == newValue.g &&
                currentValue.b == newValue.b && currentValue.a == newValue.a)
                return false;

            currentValue = newValue;
            return true;
        }

        /// <summary>
        /// Uses T.Equals, so a struct without its own Equals is compared field by field through
        /// reflection.
        /// </summary>
        public static bool SetStruct<T>(ref T currentValue, T newValue) where T : struct
        {
            if (currentValue.Equals(newValue))
                return false;

            currentValue = newValue;
            return true;
        }

        /// <summary>
        /// Null to null is no change and null to a value assigns; otherwise currentValue.Equals
        /// decides, so a type's own Equals can treat a different instance as equal.
        /// </summary>
        public static bool SetClass<T>(ref T currentValue, T newValue) where T : class
        {
            if ((currentValue == null && newValue == null) || (currentValue != null && currentValue.Equals(newValue)))
                return false;

            currentValue = newValue;
            return true;
        }

        /// <summary>
        /// A null or destroyed target is skipped silently, like the other UI and audio helpers
        /// here.
        /// </summary>
        public static void SetActive(GameObject go, bool active)
        {
            if (go) { go.SetActive(active); }
        }
        /// <summary>
        /// For a Behaviour this toggles enabled rather than the GameObject's active state.
        /// </summary>
        public static void SetActive(Behaviour go, bool active)
        {
            if (go) { go.enabled = active; }
        }

        public static void SetSprite(Image img, Sprite sprite)
        {
            if (img) { img.sprite = sprite; }
        }

        public static Sprite GetSprite(Image img, Sprite def = null)
        {
            return img ? img.sprite : def;
        }

        /// <summary>
        /// Off the main thread the append is queued through ExecuteOnMainThread and happens later;
        /// on the main thread the text changes at once. The case change applies only to the
        /// appended part.
        /// </summary>
        public static void AppendText(Text t, string text, WordCase wc = WordCase.None)
        {
            if (t)
            {
                if (!TelvelixApp.IsOnMainThread)
                {
                    TelvelixApp.ExecuteOnMainThread(() =>
                    {
                        t.text += TelvelixEncoding.ChangeWordCase(text, wc);
                    });
                }
                else
                {
                    t.text += TelvelixEncoding.ChangeWordCase(text, wc);
                }
            }
        }

        /// <summary>
        /// Replaces the whole text with the converted string on the calling thread.
        /// </summary>
        public static void SetText(Text t, string text, WordCase wc = WordCase.None)
        {
            if (t) { t.text = TelvelixEncoding.ChangeWordCase(text, wc); }
        }
        public static void SetText(InputField t, string text, WordCase wc = WordCase.None)
        {
            if (t) { t.text = TelvelixEncoding.ChangeWordCase(text, wc); }
        }

        /// <summary>
        /// Returns def for a null or destroyed field, and "" by default.
        /// </summary>
        public static string GetText(Text t, string def = "")
        {
            return t ? t.text : def;
        }
        public static string GetText(InputField t, string def = "")
        {
            return t ? t.text : def;
        }


        /// <summary>
        /// Plays only in play mode. Mute is reset from TelvelixApp.EnableSound on every play, overriding
        /// SetMute; without a TelvelixApp instance sound plays unmuted.
        /// </summary>
        public static void Play(AudioSource audio)
        {
            if (audio && Application.isPlaying)
            {
                audio.mute = !(TelvelixApp.Instance ? TelvelixApp.Instance.EnableSound : true);
                audio.Play();
            }
        }

        public static void Stop(AudioSource audio)
        {
            if (audio) { audio.Stop(); }
        }

        public static void SetMute(AudioSource audio, bool mute)
        {
            if (audio) { audio.mute = mute; }
        }


        public static void SetVolume(AudioSource audio, float volume)
        {
            if (audio) { audio.volume = volume; }
        }

        /// <summary>
        /// Hashes the state name on each call and defers to the hash overload.
        /// </summary>
        public static void Play(Animator anim, string stateName)
        {
            Play(anim, Animator.StringToHash(stateName));
        }

        public static void Play(Animator anim, int stateNameHash)
        {
            if (anim)
            {
                // Stopping and rebinding resets the Animator to its default bindings, so the state
                // restarts even if it is already playing.
                anim.Stop();
                anim.Rebind();
                anim.Play(stateNameHash);
            }
        }

        public static void Stop(Animator anim)
        {
            if (anim) { anim.Stop(); }
        }



        /// <summary>
        /// Uses LoadScene in its default single mode, which replaces the open scenes.
        /// </summary>
        public static void StartScene(string name)
        {
            UnityEngine.SceneManagement.SceneManager.LoadScene(name);
        }



        /// <summary>
        /// True on every frame the left button is held over rect, not only on the press frame; no
        /// camera is passed, which suits a screen-space overlay canvas.
        /// </summary>
        public static bool IsClick_In(RectTransform rect)
        {
            return Input.GetMouseButton(0) && RectTransformUtility.RectangleContainsScreenPoint(rect, Input.mousePosition);
        }

        /// <summary>
        /// Same held-button test, but true when the pointer is outside rect.
        /// </summary>
        public static bool IsClick_Out(RectTransform rect)
        {
            return Input.GetMouseButton(0) && !RectTransformUtility.RectangleContainsScreenPoint(rect, Input.mousePosition);
        }
    }
}
