// Part of the engine stand-in for UnityEngine: the engine's inner workings that Unity keeps in
// native code - the object registry, messages by name, activation lifecycle, coroutine scheduling,
// Destroy at the end of the frame, Instantiate's cloning and the serializer's defaults.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Engine
    {
        internal static readonly List<GameObject> Objects = new List<GameObject>();
        internal static readonly List<Object> PendingDestroy = new List<Object>();
        internal static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        internal static int Frame;
        internal static bool InEndOfFrame;

        private const BindingFlags AllInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private static readonly Dictionary<(Type, string), MethodInfo> s_Methods = new Dictionary<(Type, string), MethodInfo>();

        // ---- messages ----

        private static MethodInfo FindMessage(Type type, string message)
        {
            MethodInfo found;
            if (s_Methods.TryGetValue((type, message), out found))
            {
                return found;
            }
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(AllInstance))
                {
                    if (m.Name == message && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition)
                    {
                        if (found == null || m.GetParameters().Length == 1)
                        {
                            found = m;
                        }
                    }
                }
                if (found != null)
                {
                    break;
                }
            }
            s_Methods[(type, message)] = found;
            return found;
        }

        internal static void Send(Component c, string message, object arg = null)
        {
            if (!(c is MonoBehaviour) || c.m_Destroyed)
            {
                return;
            }
            MethodInfo m = FindMessage(c.GetType(), message);
            if (m == null)
            {
                return;
            }
            try
            {
                m.Invoke(c, m.GetParameters().Length == 1 ? new object[] { arg } : null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        internal static void SendToObject(GameObject go, string message, object arg = null)
        {
            foreach (Component c in go.m_Components.ToArray())
            {
                if (!go.m_Destroyed)
                {
                    Send(c, message, arg);
                }
            }
        }

        // ---- lifecycle ----

        // Brings every component below go in line with its object's active state:
        // Awake and OnEnable when active, OnDisable and stopped coroutines when not.
        internal static void Sync(GameObject go)
        {
            bool active = go.activeInHierarchy;
            foreach (Component c in go.m_Components.ToArray())
            {
                if (c.m_Destroyed)
                {
                    continue;
                }
                if (active)
                {
                    if (!go.activeInHierarchy)
                    {
                        break;
                    }
                    Wake(c);
                }
                else
                {
                    if (c is Behaviour b)
                    {
                        SyncEnable(b);
                    }
                    if (c is MonoBehaviour mb)
                    {
                        StopCoroutines(mb);
                    }
                }
            }
            foreach (Transform child in go.m_Transform.m_Children.ToArray())
            {
                Sync(child.m_GameObject);
            }
        }

        internal static void Wake(Component c)
        {
            if (!c.m_Awoken)
            {
                c.m_Awoken = true;
                Send(c, "Awake");
            }
            if (c is Behaviour b)
            {
                SyncEnable(b);
            }
        }

        internal static void SyncEnable(Behaviour b)
        {
            bool want = b.m_Awoken && b.m_Enabled && !b.m_Destroyed && !b.m_Dying && b.m_GameObject.activeInHierarchy;
            if (want && !b.m_EnableSent)
            {
                b.m_EnableSent = true;
                b.EngineEnable();
                Send(b, "OnEnable");
            }
            else if (!want && b.m_EnableSent)
            {
                b.m_EnableSent = false;
                b.EngineDisable();
                Send(b, "OnDisable");
            }
        }

        internal static bool IsLive(Component c)
        {
            return c is not null && !c.m_Destroyed && c.m_GameObject is not null && !c.m_GameObject.m_Destroyed;
        }

        internal static List<T> AllComponents<T>() where T : Component
        {
            List<T> list = new List<T>();
            foreach (GameObject go in Objects)
            {
                foreach (Component c in go.m_Components)
                {
                    if (c is T t)
                    {
                        list.Add(t);
                    }
                }
            }
            return list;
        }

        // ---- destroy ----

        internal static void ProcessDestroy()
        {
            while (PendingDestroy.Count > 0)
            {
                Object[] batch = PendingDestroy.ToArray();
                PendingDestroy.Clear();
                foreach (Object o in batch)
                {
                    DestroyNow(o);
                }
            }
        }

        private static void Subtree(GameObject go, List<GameObject> list)
        {
            list.Add(go);
            foreach (Transform child in go.m_Transform.m_Children)
            {
                Subtree(child.m_GameObject, list);
            }
        }

        private static void DestroyNow(Object o)
        {
            if (o.m_Destroyed)
            {
                return;
            }
            if (o is GameObject go)
            {
                List<GameObject> all = new List<GameObject>();
                Subtree(go, all);
                foreach (GameObject g in all)
                {
                    g.m_Dying = true;
                }
                Sync(go);
                foreach (GameObject g in all)
                {
                    foreach (Component c in g.m_Components.ToArray())
                    {
                        if (c.m_Awoken)
                        {
                            Send(c, "OnDestroy");
                        }
                    }
                }
                foreach (GameObject g in all)
                {
                    foreach (Component c in g.m_Components)
                    {
                        c.m_Destroyed = true;
                    }
                    g.m_Destroyed = true;
                    Objects.Remove(g);
                }
                Transform p = go.m_Transform.m_Parent;
                if (p is not null)
                {
                    p.m_Children.Remove(go.m_Transform);
                }
            }
            else if (o is Component c)
            {
                if (c is Transform)
                {
                    Debug.LogError("Destroying the Transform component is not allowed.");
                    return;
                }
                c.m_Dying = true;
                if (c is Behaviour b)
                {
                    SyncEnable(b);
                }
                if (c is MonoBehaviour mb)
                {
                    StopCoroutines(mb);
                }
                if (c.m_Awoken)
                {
                    Send(c, "OnDestroy");
                }
                c.m_Destroyed = true;
                if (c.m_GameObject is not null)
                {
                    c.m_GameObject.m_Components.Remove(c);
                }
            }
            else
            {
                // Any other Object is only marked destroyed; Unity also sends OnDisable and
                // OnDestroy to a ScriptableObject that it destroys.
                o.m_Destroyed = true;
            }
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine co = new Coroutine();
            co.Owner = owner;
            co.Routine = routine;
            if (routine == null || !IsLive(owner) || !owner.m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + (owner.m_GameObject is null ? "" : owner.name) + "' is inactive!");
                co.Done = true;
                return co;
            }
            Coroutines.Add(co);
            Advance(co);
            return co;
        }

        private static void Advance(Coroutine co)
        {
            bool more;
            try
            {
                more = co.Routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                more = false;
            }
            if (!more)
            {
                co.Done = true;
                // A coroutine waiting on this one goes on at once, as in Unity.
                foreach (Coroutine waiter in Coroutines.ToArray())
                {
                    if (!waiter.Done && waiter.Wait == co && IsLive(waiter.Owner) && waiter.Owner.m_GameObject.activeInHierarchy)
                    {
                        Advance(waiter);
                    }
                }
                return;
            }
            object wait = co.Routine.Current;
            co.Wait = wait;
            co.YieldFrame = Frame;
            if (wait is WaitForSeconds ws)
            {
                co.ResumeAt = Time.time + ws.m_Seconds;
            }
            else if (wait is WaitForSecondsRealtime wr)
            {
                co.ResumeAt = Time.realtimeSinceStartup + wr.m_Seconds;
            }
            else if (wait is WaitForEndOfFrame)
            {
                co.EndOfFrameFrame = InEndOfFrame ? Frame + 1 : Frame;
            }
        }

        private static bool Ready(Coroutine co, bool endOfFrame)
        {
            object wait = co.Wait;
            if (wait is WaitForEndOfFrame)
            {
                return endOfFrame && Frame >= co.EndOfFrameFrame;
            }
            if (endOfFrame)
            {
                return false;
            }
            if (wait is Coroutine inner)
            {
                return inner.Done;
            }
            if (Frame <= co.YieldFrame)
            {
                return false;
            }
            if (wait is WaitForSeconds)
            {
                return Time.time >= co.ResumeAt;
            }
            if (wait is WaitForSecondsRealtime)
            {
                return Time.realtimeSinceStartup >= co.ResumeAt;
            }
            if (wait is AsyncOperation op)
            {
                return op.isDone;
            }
            // Any other yielded value, a nested IEnumerator included, resumes one frame later
            // without being run; Unity runs a yielded IEnumerator as a nested coroutine and waits
            // for it to finish.
            return true;
        }

        internal static void ResumeCoroutines(bool endOfFrame)
        {
            InEndOfFrame = endOfFrame;
            foreach (Coroutine co in Coroutines.ToArray())
            {
                if (co.Done)
                {
                    continue;
                }
                if (!IsLive(co.Owner) || !co.Owner.m_GameObject.activeInHierarchy)
                {
                    co.Done = true;
                    continue;
                }
                if (Ready(co, endOfFrame))
                {
                    Advance(co);
                }
            }
            InEndOfFrame = false;
            Coroutines.RemoveAll(c => c.Done);
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine co in Coroutines)
            {
                if (co.Owner == (object)owner)
                {
                    co.Done = true;
                }
            }
        }

        // ---- Instantiate ----

        internal static GameObject Clone(GameObject original, Dictionary<Object, Object> map)
        {
            GameObject root = CloneTree(original, map, null);
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                if (pair.Key is Component src)
                {
                    SerializationCallback(src, true);
                    CopyFields(src, pair.Value, src.GetType(), map, 0);
                    ApplyDefaults(pair.Value, src.GetType(), 0);
                    SerializationCallback(pair.Value, false);
                }
            }
            root.name = original.name + "(Clone)";
            List<GameObject> all = new List<GameObject>();
            Subtree(root, all);
            Objects.AddRange(all);
            if (root.activeInHierarchy)
            {
                Sync(root);
            }
            return root;
        }

        private static void SerializationCallback(object o, bool before)
        {
            if (o is ISerializationCallbackReceiver r)
            {
                try
                {
                    if (before)
                    {
                        r.OnBeforeSerialize();
                    }
                    else
                    {
                        r.OnAfterDeserialize();
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        private static GameObject CloneTree(GameObject original, Dictionary<Object, Object> map, Transform parent)
        {
            GameObject go = new GameObject(original.name, true);
            go.m_ActiveSelf = original.m_ActiveSelf;
            map[original] = go;
            foreach (Component src in original.m_Components)
            {
                Component c = (Component)Activator.CreateInstance(src.GetType(), true);
                c.m_GameObject = go;
                go.m_Components.Add(c);
                if (c is Transform t && go.m_Transform is null)
                {
                    go.m_Transform = t;
                }
                map[src] = c;
            }
            if (parent is not null)
            {
                go.m_Transform.m_Parent = parent;
                parent.m_Children.Add(go.m_Transform);
            }
            foreach (Transform child in original.m_Transform.m_Children)
            {
                CloneTree(child.m_GameObject, map, go.m_Transform);
            }
            return go;
        }

        private static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (Type t = type; t != null && t != typeof(object) && t != typeof(Object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(AllInstance))
                {
                    if (f.IsLiteral || f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false))
                    {
                        continue;
                    }
                    if (f.IsPublic || f.IsDefined(typeof(SerializeField), false))
                    {
                        yield return f;
                    }
                }
            }
        }

        // A plain class the serializer would store by value: [Serializable], not an engine object,
        // not a delegate, not a system or generic type (List<T> is handled separately).
        private static bool IsSerializableClass(Type type)
        {
            return type.IsClass && !type.IsAbstract && !type.IsArray && !type.IsGenericType
                && !typeof(Object).IsAssignableFrom(type) && !typeof(Delegate).IsAssignableFrom(type)
                && type.IsDefined(typeof(SerializableAttribute), false)
                && !(type.Namespace != null && type.Namespace.StartsWith("System", StringComparison.Ordinal));
        }

        private static bool IsList(Type type)
        {
            return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>);
        }

        private static object NewInstance(Type type)
        {
            if (type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            {
                return Activator.CreateInstance(type, true);
            }
            return RuntimeHelpers.GetUninitializedObject(type);
        }

        private static void CopyFields(object src, object dst, Type type, Dictionary<Object, Object> map, int depth)
        {
            foreach (FieldInfo f in SerializedFields(type))
            {
                object value;
                if (CopyValue(f.GetValue(src), f.FieldType, map, depth, out value))
                {
                    f.SetValue(dst, value);
                }
            }
            if (src is Events.UnityEventBase se)
            {
                Events.UnityEventBase de = (Events.UnityEventBase)dst;
                de.m_Calls.Clear();
                foreach (Delegate d in se.m_Calls)
                {
                    de.m_Calls.Add(RemapDelegate(d, map));
                }
            }
        }

        // A listener on an Object inside the clone is rebound to its counterpart; one on a compiler
        // closure is rebound to a shallow copy whose captured Objects inside the clone are remapped.
        private static Delegate RemapDelegate(Delegate d, Dictionary<Object, Object> map)
        {
            Object target = d.Target as Object;
            Object mapped;
            if (target is not null && map.TryGetValue(target, out mapped) && d.GetInvocationList().Length == 1)
            {
                return Delegate.CreateDelegate(d.GetType(), mapped, d.Method);
            }
            if (d.Target is not null && target is null && d.GetInvocationList().Length == 1
                && d.Target.GetType().IsDefined(typeof(CompilerGeneratedAttribute), false))
            {
                object closure = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(d.Target, null);
                foreach (FieldInfo f in closure.GetType().GetFields(AllInstance))
                {
                    if (f.GetValue(closure) is Object o && map.TryGetValue(o, out mapped))
                    {
                        f.SetValue(closure, mapped);
                    }
                }
                return Delegate.CreateDelegate(d.GetType(), closure, d.Method);
            }
            return d;
        }

        private static bool CopyValue(object value, Type type, Dictionary<Object, Object> map, int depth, out object result)
        {
            result = null;
            if (typeof(Object).IsAssignableFrom(type))
            {
                Object o = value as Object;
                Object mapped;
                result = o is not null && map.TryGetValue(o, out mapped) ? mapped : value;
                return true;
            }
            if (type.IsValueType || type == typeof(string))
            {
                result = value;
                return true;
            }
            // Arrays of arrays and lists of lists are copied element by element here, though
            // Unity's serializer does not store such nested collections and leaves them at their
            // initial values in a clone.
            if (type.IsArray && type.GetArrayRank() == 1)
            {
                if (value == null)
                {
                    return true;
                }
                Array src = (Array)value;
                Type elem = type.GetElementType();
                Array dst = Array.CreateInstance(elem, src.Length);
                for (int i = 0; i < src.Length; i++)
                {
                    object v;
                    if (CopyValue(src.GetValue(i), elem, map, depth + 1, out v))
                    {
                        dst.SetValue(v, i);
                    }
                }
                result = dst;
                return true;
            }
            if (IsList(type))
            {
                if (value == null)
                {
                    return true;
                }
                Type elem = type.GetGenericArguments()[0];
                IList dst = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value)
                {
                    object v;
                    dst.Add(CopyValue(item, elem, map, depth + 1, out v) ? v : null);
                }
                result = dst;
                return true;
            }
            if (IsSerializableClass(type) && depth < 8)
            {
                if (value == null)
                {
                    return true;
                }
                object dst = NewInstance(type);
                CopyFields(value, dst, type, map, depth + 1);
                result = dst;
                return true;
            }
            return false;
        }

        // What the serializer gives a freshly added component: no null strings, arrays, lists or
        // [Serializable] plain objects in its serialized fields.
        internal static void ApplyDefaults(object obj, Type type, int depth)
        {
            if (depth > 7)
            {
                return;
            }
            foreach (FieldInfo f in SerializedFields(type))
            {
                Type ft = f.FieldType;
                object value = f.GetValue(obj);
                if (value == null)
                {
                    if (ft == typeof(string))
                    {
                        f.SetValue(obj, "");
                    }
                    else if (ft.IsArray && ft.GetArrayRank() == 1)
                    {
                        f.SetValue(obj, Array.CreateInstance(ft.GetElementType(), 0));
                    }
                    else if (IsList(ft))
                    {
                        f.SetValue(obj, Activator.CreateInstance(ft));
                    }
                    else if (IsSerializableClass(ft) && ft.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                    {
                        object created = Activator.CreateInstance(ft, true);
                        ApplyDefaults(created, ft, depth + 1);
                        f.SetValue(obj, created);
                    }
                }
                else if (IsSerializableClass(ft) && IsSerializableClass(value.GetType()))
                {
                    ApplyDefaults(value, value.GetType(), depth + 1);
                }
            }
        }

        // ---- reset ----

        internal static void Reset()
        {
            foreach (GameObject go in Objects)
            {
                foreach (Component c in go.m_Components)
                {
                    c.m_Destroyed = true;
                }
                go.m_Destroyed = true;
            }
            Objects.Clear();
            PendingDestroy.Clear();
            Coroutines.Clear();
            Frame = 0;
            InEndOfFrame = false;
        }
    }
}
