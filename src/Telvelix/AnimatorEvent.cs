/*
 * Lets an animation event on the required Animator call OnAnimatorEvent, which forwards to a
 * UnityEvent set in the Inspector; one per object.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Telvelix
{
    [AddComponentMenu("Miscellaneous/Animator Event")]
    [RequireComponent(typeof(Animator))]
    [DisallowMultipleComponent]
    public class AnimatorEvent : MonoBehaviour
    {
        [SerializeField]
        private UnityEvent m_Event;

        /// <summary>
        /// 动画事件
        /// </summary>
        public void OnAnimatorEvent()
        {
            m_Event.Invoke();
        }
    }
}
