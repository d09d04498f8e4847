/*
 * Describes one mouse button, reports whether it was pressed or released this frame, and finds the
 * object under the pointer.
 */
using UnityEngine;

namespace Telvelix
{
    public class MouseInput : TelvelixObject
    {
        public GameObject gameObject
        {
            get
            {
                // Once a collider is found, the object is cached for the life of this instance; a
                // miss is retried on the next read.
                if (!_gameObject)
                {
                    Vector3 v = Camera.main.ScreenToWorldPoint (Input.mousePosition);
                    Collider2D c = Physics2D.OverlapPoint(v);
                    this._gameObject = c != null ? c.gameObject : null;
                }
                return _gameObject;
            }
        }
        GameObject _gameObject;

        public MouseButton Button { get; private set; }
        public bool IsDown { get { return Input.GetMouseButtonDown((int)Button); } }
        public bool IsUp { get { return Input.GetMouseButtonUp((int)Button); } }
        /// <summary>
        /// True only when the press and the release both fall in the same frame.
        /// </summary>
        public bool IsClick { get { return IsDown && IsUp; } }

        public MouseInput (MouseButton button)
        {
            Button = button;
        }

    }
}
