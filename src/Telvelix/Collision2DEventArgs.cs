/*
 * Carries the data of one 2D physics callback: either a Collision2D or a bare trigger Collider2D,
 * together with a TelvelixColliderState.
 */
using UnityEngine;

namespace Telvelix
{
    public class Collision2DEventArgs
    {
        public Collision2D Collision2D { get; private set; }
        UnityEngine.Collider2D _trigger2D;
        /// <summary>
        /// With a collision the collider comes from it, otherwise from the stored trigger, so
        /// gameObject and IsTrigger both refer to whichever collider this returns.
        /// </summary>
        public Collider2D Trigger2D { get { return this.Collision2D != null ? this.Collision2D.collider : this._trigger2D; } }
        public GameObject gameObject { get { return this.Trigger2D.gameObject; } }
        public TelvelixColliderState State { get; private set; }
        /// <summary>
        /// Setting this changes the collider itself, not just these args.
        /// </summary>
        public bool IsTrigger { get { return Trigger2D.isTrigger; } set { Trigger2D.isTrigger = value; } }

        public Collision2DEventArgs (Collider2D trigger, TelvelixColliderState state)
        {
            this._trigger2D = trigger;
            this.State = state;
        }
        public Collision2DEventArgs (Collision2D collision, TelvelixColliderState state)
        {
            this.Collision2D = collision;
            this.State = state;
        }

    }
}
