/*
 * A dialog with a title bar, a content area holding text and an image, and up to three buttons,
 * which OnCreate looks up under the names titleBar, content and buttons. Each button that is found
 * gets one click listener: it first runs onButtonClick, which closes the dialog unless overridden,
 * and then raises OnButtonClick. Title, Text and Image read and write the found widgets through
 * TelvelixComponent helpers.
 */
using UnityEngine;
using UnityEngine.UI;
using Telvelix.UI;

namespace Telvelix.Dialog
{
    /**
     * A Model Dialog
     */
    [AddComponentMenu("Telvelix/Dialogs/Model Dialog")]
    public class ModelDialog : TelvelixDialog
    {
        // Model containt
        [SerializeField]
        private GameObject m_TitleBar;
        [SerializeField]
        private Image m_TitleBackgroundImage;
        [SerializeField]
        private Text m_TitleText;

        [Space(10)]

        [SerializeField]
        private GameObject m_Content;
        [SerializeField]
        private Text m_ContentText;
        [SerializeField]
        private Image m_ContentImage;

        [Space(10)]

        [SerializeField]
        private TelvelixLayout m_ButtonLayout;
        [SerializeField]
        private Button m_OkButton;
        [SerializeField]
        private Button m_CancelButton;
        [SerializeField]
        private Button m_OptionButton;

        /// <summary>
        /// 按钮触发事件
        /// </summary>
        /// <param name="index">the clicked button</param>
        public delegate void ButtonClickEventHandler(ModelDialog dlg, Button index);
        /// <summary>
        /// Raised after onButtonClick, so with the default behaviour subscribers run when the
        /// dialog is already closed and OnClosed has already fired.
        /// </summary>
        public event ButtonClickEventHandler OnButtonClick;

        public Text ContentText
        {
            get
            {
                return m_ContentText;
            }
            set
            {
                // Replacing the widget also changes what Text reads and writes, since Text goes
                // through this property.
                m_ContentText = value;
            }
        }

        public Image ContentImage
        {
            get
            {
                return m_ContentImage;
            }
            set
            {
                // Replacing the widget also changes what the Image property reads and writes.
                m_ContentImage = value;
            }
        }

        public string Title
        {
            get { return TelvelixComponent.GetText(m_TitleText); }
            set { TelvelixComponent.SetText(m_TitleText, value); }
        }
        public string Text
        {
            get { return TelvelixComponent.GetText(ContentText); }
            set { TelvelixComponent.SetText(ContentText, value); }
        }
        public Sprite Image
        {
            get { return TelvelixComponent.GetSprite(ContentImage); }
            set { TelvelixComponent.SetSprite(ContentImage, value); }
        }


        public Button Button_OK
        {
            get
            {
                return m_OkButton;
            }
            set
            {
                m_OkButton = value;
            }
        }
        public Button Button_Cancel
        {
            get
            {
                return m_CancelButton;
            }
            set
            {
                m_CancelButton = value;
            }
        }
        public Button Button_Option
        {
            get
            {
                return m_OptionButton;
            }
            set
            {
                m_OptionButton = value;
            }
        }


        protected override void OnCreate()
        {
            // Each group of lookups runs only when its parent lookup succeeds; otherwise those
            // fields keep whatever the inspector assigned.
            if (GetChild("titleBar", ref m_TitleBar))
            {
                GetComponent(m_TitleBar, string.Empty, ref m_TitleBackgroundImage, true);
                GetComponent(m_TitleBar, "title", ref m_TitleText, true);
            }
            if (GetChild("content", ref m_Content))
            {
                GetComponent(m_Content, "contentText", ref m_ContentText, true);
                GetComponent(m_Content, "contentImage", ref m_ContentImage, true);
            }
            // The buttons are looked up and wired only when the layout lookup succeeds.
            if (GetComponent("buttons", ref m_ButtonLayout))
            {
                GetComponent(m_ButtonLayout.gameObject, "btnOK", ref m_OkButton);
                GetComponent(m_ButtonLayout.gameObject, "btnCancel", ref m_CancelButton);
                GetComponent(m_ButtonLayout.gameObject, "btnOption", ref m_OptionButton);

                // Unity's bool conversion skips slots whose button is missing or destroyed, so
                // fewer than three buttons may be wired.
                Button[] btns = { m_OkButton, m_CancelButton, m_OptionButton };
                foreach (var b in btns)
                {
                    if (b)
                        b.onClick.AddListener(() => {
                            onButtonClick(b);
                            if (OnButtonClick != null)
                                OnButtonClick(this, b);
                        });
                }
            }
        }

        /// <summary>
        /// Runs for every wired button, OK included; override it without calling the base to keep
        /// the dialog open for some buttons.
        /// </summary>
        protected virtual void onButtonClick(Button b)
        {
            Close();
        }
    }
}
