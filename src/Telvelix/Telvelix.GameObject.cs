/*
 * Routes Unity's 2D trigger and collision messages for this object into one handler. Each of the
 * six message methods wraps its collider or collision with an Enter, Stay or Exit state.
 * _OnCollision2D then calls the overridable OnCollision2D, followed by every callback registered
 * through the Collision2DCallbacks event. onStart sets the update mode to per-frame.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Telvelix
{
    /// <summary> Class cơ bản trong game </summary>
    public abstract class TelvelixGameObject : TelvelixComponent
    {
        /// <summary>
        /// Holds handlers added through Collision2DCallbacks, invoked in list order after the
        /// OnCollision2D override.
        /// </summary>
        protected readonly TelvelixList<OnCollision2D> _collision2DCallbacks = new TelvelixList<OnCollision2D>();

        protected override void onStart() { UpdateMode = UpdateMode.UpdateFrame; }

        /// <summary> Danh sách sự kiện va chạm đăng ký trực tiếp với đối tượng </summary>
        public event OnCollision2D Collision2DCallbacks { add { _collision2DCallbacks.Add(value); } remove { _collision2DCallbacks.Remove(value); } }

        void OnTriggerEnter2D(Collider2D collision) { _OnCollision2D(new Collision2DEventArgs(collision, TelvelixColliderState.Enter)); }
        void OnTriggerStay2D(Collider2D collision) { _OnCollision2D(new Collision2DEventArgs(collision, TelvelixColliderState.Stay)); }
        void OnTriggerExit2D(Collider2D collision) { _OnCollision2D(new Collision2DEventArgs(collision, TelvelixColliderState.Exit)); }

        void OnCollisionEnter2D(Collision2D collision) { _OnCollision2D(new Collision2DEventArgs(collision, TelvelixColliderState.Enter)); }
        void OnCollisionStay2D(Collision2D collision) { _OnCollision2D(new Collision2DEventArgs(collision, TelvelixColliderState.Stay)); }
        void OnCollisionExit2D(Collision2D collision) { _OnCollision2D(new Collision2DEventArgs(collision, TelvelixColliderState.Exit)); }

        /// <summary>
        /// The subclass override runs before registered handlers, so it sees each event first.
        /// Every handler then gets this object as sender, together with the same event args
        /// instance.
        /// </summary>
        void _OnCollision2D(Collision2DEventArgs collision)
        {
            OnCollision2D(collision);
            foreach (OnCollision2D handle in _collision2DCallbacks) handle.Invoke(this, collision);
        }

        /// <summary> Sự kiện va chạm </summary>
        protected virtual void OnCollision2D(Collision2DEventArgs collision) { }
    }
}
