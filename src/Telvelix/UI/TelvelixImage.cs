using UnityEngine;
using UnityEngine.UI;

namespace Telvelix.UI
{
    /// <summary> Image giữ lượng tô ngang và tô tròn </summary>
    [AddComponentMenu("Telvelix/UI/Telvelix Image")]
    public class TelvelixImage : Image
    {
        [SerializeField]
        FillType m_FillType;
        [SerializeField]
        float m_FillAmountX = 1f;
        [SerializeField]
        float m_RadialFillAmount = 1f;

        public FillType FillType { get { return m_FillType; } set { m_FillType = value; } }

        /// <summary> Lượng tô theo chiều ngang (0..1) </summary>
        public float FillAmountX { get { return m_FillAmountX; } set { m_FillAmountX = value; } }

        /// <summary> Lượng tô tròn (0..1) </summary>
        public float RadialFillAmount { get { return m_RadialFillAmount; } set { m_RadialFillAmount = value; } }
    }
}
