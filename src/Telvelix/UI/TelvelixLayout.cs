using System;
using UnityEngine;

namespace Telvelix.UI
{
    /// <summary> Layout ngang các con đang hiện </summary>
    [AddComponentMenu("Telvelix/UI/Telvelix Layout")]
    [RequireComponent(typeof(RectTransform))]
    public class TelvelixLayout : TelvelixComponent
    {
        /// <summary> Lề trái / phải </summary>
        [Serializable]
        public class LayoutPadding
        {
            public float left;
            public float right;
        }

        public LayoutPadding Padding;
        public float ChildSpacing;

        /// <summary>
        /// Places the active children in a row from the left edge plus Padding.left, with
        /// ChildSpacing between them; the y position of each child is kept.
        /// </summary>
        public void RefreshLayout()
        {
            RectTransform rt = rectTransform;
            float x = rt ? -rt.pivot.x * rt.sizeDelta.x : 0f;
            x += Padding.left;
            for (int i = 0; i < transform.childCount; ++i)
            {
                Transform child = transform.GetChild(i);
                if (!child.gameObject.activeSelf) continue;
                RectTransform crt = child as RectTransform;
                float w = crt ? crt.sizeDelta.x : 0f;
                float px = crt ? crt.pivot.x : 0.5f;
                child.localPosition = new Vector3(x + px * w, child.localPosition.y, child.localPosition.z);
                x += w + ChildSpacing;
            }
        }
    }
}
