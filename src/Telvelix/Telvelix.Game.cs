using UnityEngine;
using Telvelix.Characters;

namespace Telvelix
{
    /// <summary> Class điều khiển dữ liệu core trong game </summary>
    [AddComponentMenu("Telvelix/TelvelixGame")]
    public abstract class TelvelixGame : TelvelixApp
    {
        /// <summary> Nhân vật chính trong game </summary>
        public TelvelixCharacter MainCharacter;

        /// <summary> Content game </summary>
        public GameObject Content;

        /// <summary> Instance trỏ đến đối tượng Game </summary>
        public static new TelvelixGame Instance { get { return TelvelixApp.Instance as TelvelixGame; } }

        /// <summary> Danh sách nhân vật </summary>
        public static TelvelixMap<int, TelvelixCharacter> Characters { get { return _Characters; } }
        /// <summary>
        /// Static, so the character list is shared by every game instance and outlives scene
        /// changes.
        /// </summary>
        static TelvelixMap<int, TelvelixCharacter> _Characters = new TelvelixMap<int, TelvelixCharacter>();

        #region -- Variants --

        /// <summary>
        /// A zero size means "not set"; ContentSize then reads it lazily from the Content
        /// RectTransform, so a real zero size is re-read on each get.
        /// </summary>
        [SerializeField]
        Vector2 m_ContentSize = Vector2.zero;
        /// <summary>
        /// Cached half-extent; the ContentSize setter resets it to zero so the next read recomputes
        /// it. For example, a size of 800x600 gives limits of (400, 300, 0).
        /// </summary>
        Vector3 m_ContentSizeLimit = Vector3.zero;

        /// <summary> Vùng mở rộng của Content </summary>
        public Vector2 ContentSize { get { if (m_ContentSize == Vector2.zero && Content) m_ContentSize = Content.GetComponent<RectTransform>().sizeDelta; return m_ContentSize; } set { m_ContentSize = value; m_ContentSizeLimit = Vector3.zero; } }

        /// <summary> Giới hạn của Content </summary>
        public virtual Vector3 ContentSizeLimit { get { if (m_ContentSizeLimit == Vector3.zero) m_ContentSizeLimit = ContentSize / 2; return m_ContentSizeLimit; } }

        #endregion -- End --

        /// <summary> Chuyển vector position về vùng an toàn trên content sao cho không vượt quá tầm nhìn của màn hình </summary>
        public Vector3 ToContentRange(Vector3 v) { return TelvelixMath.InRange(v, -ContentSizeLimit, ContentSizeLimit); }
    }
}
