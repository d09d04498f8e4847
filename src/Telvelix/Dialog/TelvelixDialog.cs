/*
 * Base class for dialogs that keeps a static list of open dialogs in the order they were shown.
 * Show and Close switch the GameObject on or off, run the OnOpen or OnClose hook, update the list
 * and raise OnShown or OnClosed. OnCreate runs once, before the base step of whichever of onStart
 * or onEnable comes first. While a dialog is open with auto-close on, each update closes it on
 * Escape or on a click outside LostTransform.
 */
using UnityEngine;
using UnityEngine.UI;
using Telvelix.UI;
using System.Collections.Generic;

namespace Telvelix.Dialog
{
    /**
    * A base dialog */
    [DisallowMultipleComponent]
    public class TelvelixDialog : TelvelixComponent
    {

        [Space(10)]

        [SerializeField]
        [Tooltip("Auto close when back press or LostTransform is lose forcus")]
        private bool m_AutoClose;

        [SerializeField]
        [Tooltip("The rect to check lose-mouse-forcus for auto close dialog. Default current object if not set.")]
        private RectTransform m_LostTransform;

        public static List<TelvelixDialog> All
        {
            get
            {
                return m_All;
            }
        }
        public static void CloseAll()
        {
            // The loop ends only because Close removes each showing dialog from m_All; dialogs
            // close newest first.
            while (m_All.Count > 0)
                CloseLast();
        }
        public static bool CloseLast()
        {
            if (m_All.Count > 0)
            {
                // The last entry is the most recently shown dialog that is still open.
                m_All[m_All.Count - 1].Close();
                return true;
            }
            return false;
        }
        
        public bool IsAutoClose
        {
            get
            {
                return m_AutoClose;
            }
            set
            {
                m_AutoClose = value;
            }
        }
        public RectTransform LostTransform
        {
            get
            {
                // An unset transform falls back to the dialog's own rectTransform, so a click
                // outside the whole dialog closes it.
                return m_LostTransform ? m_LostTransform : rectTransform;
            }
            set
            {
                m_LostTransform = value;
            }
        }

        public bool IsCreate { get; private set; }
        public bool IsShowing
        {
            get { return gameObject.activeSelf; }
        }
        public event System.EventHandler OnShown = null;
        public event System.EventHandler OnClosed = null;

        protected override void onStart()
        {
            if (!IsCreate) { OnCreate(); IsCreate = true; }
            base.onStart();
        }
        protected override void onEnable()
        {
            if (!IsCreate) { OnCreate(); IsCreate = true; }
            base.onEnable();
        }

        /** Show this */
        public void Show()
        {
            // Showing a dialog that is already showing does nothing and adds no duplicate entry. A
            // dialog switched on some other way already counts as showing, so Show skips it and it
            // never joins m_All.
            if (!IsShowing)
            {
                TelvelixComponent.SetActive(gameObject, true);
                OnOpen();
                m_All.Add(this);
                if (OnShown != null)
                    OnShown(this, new System.EventArgs());
            }
        }

        /** Close this */
        public void Close()
        {
            if (IsShowing)
            {
                TelvelixComponent.SetActive(gameObject, false);
                OnClose();
                m_All.Remove(this);
                if (OnClosed != null)
                    OnClosed(this, new System.EventArgs());
            }
        }

        protected virtual void OnCreate()
        {

        }

        protected virtual void OnOpen()
        {

        }

        /** Override this for close operation.*/
        protected virtual void OnClose()
        {

        }

        internal override void _Update()
        {
            base._Update();
            // If Escape and an outside click happen in the same frame, the second Close does
            // nothing because IsShowing is already false.
            if (IsShowing && IsAutoClose)
            {
                if (Input.GetKeyUp(KeyCode.Escape))
                {
                    Close();
                }
                if (TelvelixComponent.IsClick_Out(LostTransform))
                {
                    Close();
                }
            }
        }

        // dialogs showed
        private static List<TelvelixDialog> m_All = new List<TelvelixDialog>();
    }
}
