/*
 * A ModelDialog subclass with a logo and a loading bar whose Image fill amount is the progress
 * value; without a bar, Progress reads as 0 and ignores writes.
 */
using UnityEngine;
using UnityEngine.UI;
using Telvelix.UI;

namespace Telvelix.Dialog
{
    public class LoadDialog : ModelDialog
    {
        public Image Logo;
        public Image LoadingBar;

        public float Progress
        {
            get
            {
                return LoadingBar != null ? LoadingBar.fillAmount : 0;
            }
            set
            {
                if(LoadingBar != null)
                {
                    LoadingBar.fillAmount = value;
                }
            }
        }

        protected override void OnOpen()
        {
        }
        protected override void OnClose()
        {
        }
    }
}
