// Part of the engine stand-in for UnityEngine: the host API that replaces Unity's player loop.
// The console player and the tests drive frames, input and quitting through it (not a Unity type).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Host
    {
        private static readonly List<Exception> s_Exceptions = new List<Exception>();
        private static readonly Dictionary<(CircleCollider2D, CircleCollider2D), bool> s_Contacts = new Dictionary<(CircleCollider2D, CircleCollider2D), bool>();
        private static bool s_HasQuit;
        private static bool s_Quitting;

        public static string ResourcesPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "Resources");

        public static List<Exception> Exceptions
        {
            get { return s_Exceptions; }
        }

        public static bool HasQuit
        {
            get { return s_HasQuit; }
        }

        // Live root GameObjects, in creation order.
        public static IEnumerable<GameObject> Roots
        {
            get
            {
                List<GameObject> roots = new List<GameObject>();
                foreach (GameObject go in Engine.Objects)
                {
                    if (!go.m_Destroyed && go.m_Transform.m_Parent is null)
                    {
                        roots.Add(go);
                    }
                }
                return roots;
            }
        }

        // Runs one frame.
        public static void Step(float deltaTime)
        {
            Engine.Frame++;
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            // Advanced by the frame's deltaTime, unlike Unity, where realtimeSinceStartup follows
            // wall-clock time whatever the frame timing.
            Time.realtimeSinceStartup += deltaTime;
            Input.Latch();

            List<MonoBehaviour> behaviours = Engine.AllComponents<MonoBehaviour>();
            foreach (MonoBehaviour b in behaviours)
            {
                if (b.isActiveAndEnabled && !b.m_Started)
                {
                    b.m_Started = true;
                    Engine.Send(b, "Start");
                }
            }
            foreach (MonoBehaviour b in behaviours)
            {
                if (b.isActiveAndEnabled && b.m_Started)
                {
                    Engine.Send(b, "Update");
                }
            }

            Engine.ResumeCoroutines(false);

            foreach (Animator a in Engine.AllComponents<Animator>())
            {
                if (a.Advance(deltaTime) && !a.m_GameObject.m_Destroyed)
                {
                    Engine.SendToObject(a.m_GameObject, "OnAnimatorEvent");
                }
            }

            // Contact messages are sent here, after Update, coroutines and animators, whereas
            // Unity runs 2D physics and sends its collision and trigger messages in the fixed-step
            // loop before Update.
            Contacts();
            Engine.ResumeCoroutines(true);
            Engine.ProcessDestroy();
            Input.EndFrame();
        }

        /// <summary>
        /// Two enabled circle colliders on different active objects touch when their centres are
        /// closer in x and y than the sum of their world radii. Unlike Unity, no Rigidbody2D is
        /// needed for the messages to be sent, and only circles take part.
        /// </summary>
        private static void Contacts()
        {
            List<CircleCollider2D> colliders = new List<CircleCollider2D>();
            foreach (CircleCollider2D c in Engine.AllComponents<CircleCollider2D>())
            {
                if (c.m_Enabled && c.m_GameObject.activeInHierarchy)
                {
                    colliders.Add(c);
                }
            }
            List<(CircleCollider2D, CircleCollider2D)> now = new List<(CircleCollider2D, CircleCollider2D)>();
            for (int i = 0; i < colliders.Count; i++)
            {
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    CircleCollider2D a = colliders[i];
                    CircleCollider2D b = colliders[j];
                    if (a.m_GameObject == (object)b.m_GameObject)
                    {
                        continue;
                    }
                    float reach = a.WorldRadius + b.WorldRadius;
                    Vector3 d = a.transform.position - b.transform.position;
                    if (d.x * d.x + d.y * d.y < reach * reach)
                    {
                        now.Add(a.GetInstanceID() < b.GetInstanceID() ? (a, b) : (b, a));
                    }
                }
            }
            Dictionary<(CircleCollider2D, CircleCollider2D), bool> previous = new Dictionary<(CircleCollider2D, CircleCollider2D), bool>(s_Contacts);
            s_Contacts.Clear();
            foreach ((CircleCollider2D, CircleCollider2D) pair in now)
            {
                bool trigger;
                bool stay = previous.TryGetValue(pair, out trigger);
                if (!stay)
                {
                    trigger = pair.Item1.m_IsTrigger || pair.Item2.m_IsTrigger;
                }
                s_Contacts[pair] = trigger;
                Contact(pair.Item1, pair.Item2, trigger, stay ? "Stay2D" : "Enter2D");
            }
            foreach (KeyValuePair<(CircleCollider2D, CircleCollider2D), bool> old in previous)
            {
                if (!s_Contacts.ContainsKey(old.Key))
                {
                    Contact(old.Key.Item1, old.Key.Item2, old.Value, "Exit2D");
                }
            }
        }

        private static void Contact(CircleCollider2D a, CircleCollider2D b, bool trigger, string phase)
        {
            if (trigger)
            {
                Deliver(a.m_GameObject, "OnTrigger" + phase, b);
                Deliver(b.m_GameObject, "OnTrigger" + phase, a);
            }
            else
            {
                Deliver(a.m_GameObject, "OnCollision" + phase, new Collision2D() { m_Collider = b });
                Deliver(b.m_GameObject, "OnCollision" + phase, new Collision2D() { m_Collider = a });
            }
        }

        private static void Deliver(GameObject go, string message, object arg)
        {
            if (go is not null && !go.m_Destroyed)
            {
                Engine.SendToObject(go, message, arg);
            }
        }

        public static void KeyDown(KeyCode key)
        {
            Input.PendingDown.Add(key);
            Input.Held.Add(key);
        }

        public static void KeyUp(KeyCode key)
        {
            Input.PendingUp.Add(key);
            Input.Held.Remove(key);
        }

        public static void SetAxis(string axis, float value)
        {
            Input.Axes[axis] = value;
        }

        public static void SetMouse(Vector3 position, bool pressed)
        {
            Input.Mouse = position;
            if (pressed && !Input.MouseHeld)
            {
                Input.PendingMouseDown = true;
            }
            if (!pressed && Input.MouseHeld)
            {
                Input.PendingMouseUp = true;
            }
            Input.MouseHeld = pressed;
        }

        // OnApplicationQuit to every behaviour on an active object, then HasQuit.
        public static void Quit()
        {
            if (s_Quitting || s_HasQuit)
            {
                return;
            }
            s_Quitting = true;
            try
            {
                Broadcast("OnApplicationQuit", null);
            }
            finally
            {
                s_Quitting = false;
            }
            s_HasQuit = true;
        }

        public static void Pause(bool pause)
        {
            Broadcast("OnApplicationPause", pause);
        }

        private static void Broadcast(string message, object arg)
        {
            foreach (MonoBehaviour b in Engine.AllComponents<MonoBehaviour>())
            {
                if (Engine.IsLive(b) && b.m_GameObject.activeInHierarchy)
                {
                    Engine.Send(b, message, arg);
                }
            }
        }

        // Drops every object silently, with pending coroutines, input and time; for tests.
        public static void Reset()
        {
            Engine.Reset();
            s_Contacts.Clear();
            Input.Reset();
            Resources.Reset();
            Time.deltaTime = 0f;
            Time.time = 0f;
            Time.realtimeSinceStartup = 0f;
            s_HasQuit = false;
            s_Quitting = false;
            lock (s_Exceptions)
            {
                s_Exceptions.Clear();
            }
        }
    }
}
