// Part of the engine stand-in for UnityEngine: the object model (Object, GameObject, Component,
// Transform, RectTransform, Behaviour, MonoBehaviour), coroutines and their yield instructions.
// The engine's inner workings (messages, lifecycle, cloning, serializer defaults) are in Engine.cs.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        private static int s_NextId;
        private int m_InstanceID;
        private string m_Name = "";
        internal bool m_Destroyed;
        internal bool m_Dying;

        public Object()
        {
            m_InstanceID = ++s_NextId;
        }

        public string name
        {
            get { return GetName(); }
            set { SetName(value); }
        }

        internal virtual string GetName()
        {
            return m_Name;
        }

        internal virtual void SetName(string value)
        {
            m_Name = value ?? "";
        }

        public int GetInstanceID()
        {
            return m_InstanceID;
        }

        public static implicit operator bool(Object o)
        {
            return !ReferenceEquals(o, null) && !o.m_Destroyed;
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = !a;
            bool bNull = !b;
            if (aNull || bNull)
            {
                return aNull && bNull;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public override bool Equals(object other)
        {
            // Compares references only, whereas Unity's Equals treats a destroyed Object as equal
            // to null, as the == operator here does.
            return ReferenceEquals(this, other);
        }

        public override int GetHashCode()
        {
            return m_InstanceID;
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        public static void Destroy(Object obj)
        {
            if (obj)
            {
                Engine.PendingDestroy.Add(obj);
            }
        }

        /// <summary>
        /// Does nothing in this stub; Unity moves the object into a scene that is not unloaded when
        /// another scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            if (original is GameObject go)
            {
                return (T)(Object)Engine.Clone(go, new Dictionary<Object, Object>());
            }
            if (original is Component c)
            {
                Dictionary<Object, Object> map = new Dictionary<Object, Object>();
                Engine.Clone(c.gameObject, map);
                return (T)map[c];
            }
            // Any other Object gets a shallow copy of every field, with reference fields shared,
            // where Unity copies only the serialized data.
            Object copy = (Object)original.MemberwiseClone();
            copy.m_InstanceID = ++s_NextId;
            copy.m_Name = original.m_Name + "(Clone)";
            return (T)copy;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal Transform m_Transform;
        internal bool m_ActiveSelf = true;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            this.name = name;
            m_Transform = new Transform();
            m_Transform.m_GameObject = this;
            m_Components.Add(m_Transform);
            Engine.Objects.Add(this);
        }

        // A bare object for cloning: no Transform yet and not registered.
        internal GameObject(string name, bool bare)
        {
            this.name = name;
        }

        public Transform transform
        {
            get { return m_Transform; }
        }

        public bool activeSelf
        {
            get { return m_ActiveSelf; }
        }

        public bool activeInHierarchy
        {
            get
            {
                if (m_Destroyed || m_Dying || !m_ActiveSelf)
                {
                    return false;
                }
                Transform p = m_Transform is null ? null : m_Transform.m_Parent;
                return p is null || p.m_GameObject.activeInHierarchy;
            }
        }

        public void SetActive(bool value)
        {
            if (m_Destroyed || m_ActiveSelf == value)
            {
                return;
            }
            m_ActiveSelf = value;
            Engine.Sync(this);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (componentType.IsInstanceOfType(m_Transform))
                {
                    return m_Transform;
                }
                return ReplaceTransform(componentType);
            }
            // Components named by RequireComponent on the type are not added in this stub, unlike
            // Unity's AddComponent, which adds them.
            Component c = (Component)Activator.CreateInstance(componentType, true);
            c.m_GameObject = this;
            Engine.ApplyDefaults(c, c.GetType(), 0);
            m_Components.Add(c);
            if (activeInHierarchy)
            {
                Engine.Wake(c);
            }
            return c;
        }

        private Transform ReplaceTransform(Type componentType)
        {
            Transform old = m_Transform;
            Transform t = (Transform)Activator.CreateInstance(componentType, true);
            t.m_GameObject = this;
            Engine.ApplyDefaults(t, componentType, 0);
            t.m_LocalPosition = old.m_LocalPosition;
            t.m_LocalRotation = old.m_LocalRotation;
            t.m_LocalScale = old.m_LocalScale;
            t.m_Parent = old.m_Parent;
            t.m_Children.AddRange(old.m_Children);
            foreach (Transform child in t.m_Children)
            {
                child.m_Parent = t;
            }
            if (t.m_Parent is not null)
            {
                int i = t.m_Parent.m_Children.IndexOf(old);
                t.m_Parent.m_Children[i] = t;
            }
            m_Components[m_Components.IndexOf(old)] = t;
            m_Transform = t;
            t.m_Awoken = old.m_Awoken;
            old.m_Destroyed = true;
            return t;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in m_Components)
            {
                if (c is T t)
                {
                    return t;
                }
            }
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in m_Components)
            {
                if (type.IsInstanceOfType(c))
                {
                    return c;
                }
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            List<T> list = new List<T>();
            foreach (Component c in m_Components)
            {
                if (c is T t)
                {
                    list.Add(t);
                }
            }
            return list.ToArray();
        }

        public T GetComponentInChildren<T>()
        {
            List<T> list = new List<T>();
            CollectInChildren(this, false, list, true);
            return list.Count > 0 ? list[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> list = new List<T>();
            CollectInChildren(this, includeInactive, list, false);
            return list.ToArray();
        }

        private static bool CollectInChildren<T>(GameObject go, bool includeInactive, List<T> list, bool firstOnly)
        {
            if (!includeInactive && !go.activeInHierarchy)
            {
                return false;
            }
            foreach (Component c in go.m_Components)
            {
                if (c is T t)
                {
                    list.Add(t);
                    if (firstOnly)
                    {
                        return true;
                    }
                }
            }
            foreach (Transform child in go.m_Transform.m_Children)
            {
                if (CollectInChildren(child.m_GameObject, includeInactive, list, firstOnly) && firstOnly)
                {
                    return true;
                }
            }
            return false;
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = m_Transform; t is not null; t = t.m_Parent)
            {
                if (t.m_GameObject.activeInHierarchy)
                {
                    T found = t.m_GameObject.GetComponent<T>();
                    if (found != null)
                    {
                        return found;
                    }
                }
            }
            return default(T);
        }
    }

    public class Component : Object
    {
        internal GameObject m_GameObject;
        internal bool m_Awoken;

        public GameObject gameObject
        {
            get { return m_GameObject; }
        }

        public Transform transform
        {
            get { return m_GameObject is null ? null : m_GameObject.m_Transform; }
        }

        internal override string GetName()
        {
            return m_GameObject is null ? base.GetName() : m_GameObject.name;
        }

        internal override void SetName(string value)
        {
            if (m_GameObject is null)
            {
                base.SetName(value);
            }
            else
            {
                m_GameObject.name = value;
            }
        }

        public T GetComponent<T>()
        {
            return m_GameObject.GetComponent<T>();
        }

        public Component GetComponent(Type type)
        {
            return m_GameObject.GetComponent(type);
        }

        public T[] GetComponents<T>()
        {
            return m_GameObject.GetComponents<T>();
        }

        public T GetComponentInChildren<T>()
        {
            return m_GameObject.GetComponentInChildren<T>();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return m_GameObject.GetComponentsInChildren<T>(includeInactive);
        }

        public T GetComponentInParent<T>()
        {
            return m_GameObject.GetComponentInParent<T>();
        }

        // Engine hooks called where OnEnable/OnDisable are sent (used by engine components).
        internal virtual void EngineEnable()
        {
        }

        internal virtual void EngineDisable()
        {
        }
    }

    public class Transform : Component
    {
        [SerializeField]
        internal Vector3 m_LocalPosition;
        [SerializeField]
        internal Quaternion m_LocalRotation = Quaternion.identity;
        [SerializeField]
        internal Vector3 m_LocalScale = Vector3.one;
        internal Transform m_Parent;
        internal readonly List<Transform> m_Children = new List<Transform>();

        internal Transform()
        {
        }

        public Vector3 localPosition
        {
            get { return m_LocalPosition; }
            set { m_LocalPosition = value; }
        }

        public Vector3 localScale
        {
            get { return m_LocalScale; }
            set { m_LocalScale = value; }
        }

        public Quaternion localRotation
        {
            get { return m_LocalRotation; }
            set { m_LocalRotation = value; }
        }

        public Vector3 localEulerAngles
        {
            get { return m_LocalRotation.eulerAngles; }
            set { m_LocalRotation = Quaternion.Euler(value.x, value.y, value.z); }
        }

        public Vector3 position
        {
            get { return m_Parent is null ? m_LocalPosition : m_Parent.TransformPoint(m_LocalPosition); }
            set { m_LocalPosition = m_Parent is null ? value : m_Parent.InverseTransformPoint(value); }
        }

        /// <summary>
        /// Internal and read-only here, where Unity's rotation is public and can be set; lossyScale
        /// and InverseTransformPoint are internal too, though public in Unity.
        /// </summary>
        internal Quaternion rotation
        {
            get { return m_Parent is null ? m_LocalRotation : Quaternion.Mul(m_Parent.rotation, m_LocalRotation); }
        }

        internal Vector3 lossyScale
        {
            get { return m_Parent is null ? m_LocalScale : Vector3.Scale(m_Parent.lossyScale, m_LocalScale); }
        }

        public Transform parent
        {
            get { return m_Parent; }
            // Like SetParent, this keeps the local values, while Unity's parent setter keeps the
            // world position.
            set { SetParent(value); }
        }

        public int childCount
        {
            get { return m_Children.Count; }
        }

        public Transform GetChild(int index)
        {
            return m_Children[index];
        }

        // Keeps the local position, rotation and scale.
        public void SetParent(Transform parent)
        {
            if (ReferenceEquals(parent, m_Parent))
            {
                return;
            }
            bool wasActive = m_GameObject.activeInHierarchy;
            if (m_Parent is not null)
            {
                m_Parent.m_Children.Remove(this);
            }
            // Unity's one-argument SetParent keeps the world position by changing the local
            // values; nothing is recomputed here, so the world position changes with the new
            // parent.
            m_Parent = parent;
            if (parent is not null)
            {
                parent.m_Children.Add(this);
            }
            if (wasActive != m_GameObject.activeInHierarchy)
            {
                Engine.Sync(m_GameObject);
            }
        }

        public Vector3 TransformPoint(Vector3 position)
        {
            Vector3 p = m_LocalPosition + Quaternion.Rotate(m_LocalRotation, Vector3.Scale(m_LocalScale, position));
            return m_Parent is null ? p : m_Parent.TransformPoint(p);
        }

        internal Vector3 InverseTransformPoint(Vector3 position)
        {
            Vector3 p = m_Parent is null ? position : m_Parent.InverseTransformPoint(position);
            p = Quaternion.Rotate(Quaternion.Inverse(m_LocalRotation), p - m_LocalPosition);
            return new Vector3(Div(p.x, m_LocalScale.x), Div(p.y, m_LocalScale.y), Div(p.z, m_LocalScale.z));
        }

        private static float Div(float a, float b)
        {
            return b == 0f ? 0f : a / b;
        }
    }

    public sealed class RectTransform : Transform
    {
        [SerializeField]
        internal Vector2 m_SizeDelta = new Vector2(100f, 100f);
        [SerializeField]
        internal Vector2 m_Pivot = new Vector2(0.5f, 0.5f);

        public Vector2 sizeDelta
        {
            get { return m_SizeDelta; }
            set { m_SizeDelta = value; }
        }

        public Vector2 pivot
        {
            get { return m_Pivot; }
            set { m_Pivot = value; }
        }

        // Simplified: the anchored position is the local position's x and y.
        public Vector2 anchoredPosition
        {
            get { return new Vector2(m_LocalPosition.x, m_LocalPosition.y); }
            set { m_LocalPosition = new Vector3(value.x, value.y, m_LocalPosition.z); }
        }

        public Rect rect
        {
            // Size is sizeDelta alone; in Unity, rect also adds the anchors' span of the parent's
            // size, so the two agree only when the anchors meet at one point.
            get { return new Rect(-m_Pivot.x * m_SizeDelta.x, -m_Pivot.y * m_SizeDelta.y, m_SizeDelta.x, m_SizeDelta.y); }
        }
    }

    public class Behaviour : Component
    {
        [SerializeField]
        internal bool m_Enabled = true;
        internal bool m_EnableSent;

        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (m_Enabled != value)
                {
                    m_Enabled = value;
                    if (m_GameObject is not null)
                    {
                        Engine.SyncEnable(this);
                    }
                }
            }
        }

        public bool isActiveAndEnabled
        {
            get { return m_EnableSent && !m_Destroyed; }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool m_Started;

        public MonoBehaviour()
        {
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return Engine.StartCoroutine(this, routine);
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour Owner;
        internal IEnumerator Routine;
        internal bool Done;
        internal object Wait;
        internal int YieldFrame;
        internal int EndOfFrameFrame;
        internal float ResumeAt;

        internal Coroutine()
        {
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;

        public WaitForSeconds(float seconds)
        {
            m_Seconds = seconds;
        }
    }

    public class WaitForSecondsRealtime
    {
        internal float m_Seconds;

        public WaitForSecondsRealtime(float time)
        {
            m_Seconds = time;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
        public WaitForEndOfFrame()
        {
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        private volatile bool m_IsDone;

        public bool isDone
        {
            get { return m_IsDone; }
            internal set { m_IsDone = value; }
        }
    }
}
