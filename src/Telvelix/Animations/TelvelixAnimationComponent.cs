/*
 * Describes reflection-driven animation steps that a component keeps as a list. Each
 * TelvelixAnimation names a field or property by a slash-separated path. Its MemberInfo getter
 * walks that path from the attached GameObject, stores the object that owns the final member in
 * currentObject, and caches what it finds. currentValue then reads that member from currentObject,
 * so it relies on MemberInfo having been resolved first. Update is a coroutine: a Batch step
 * launches its children's coroutines on the app, and a Single step first checks that its member
 * resolves.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Telvelix.Animations
{
    [AddComponentMenu("Telvelix/Animation")]
    public class TelvelixAnimationComponent : TelvelixComponent
    {
        /// <summary>
        /// Serialized list of animation steps set on the component; nothing in the component itself
        /// runs them.
        /// </summary>
        public List<TelvelixAnimation> Frames;
    }

    [Serializable]
    public class TelvelixAnimation
    {
        /// <summary>
        /// Child steps that a Batch launches together; the field is readonly, so the list object
        /// itself is never replaced.
        /// </summary>
        private readonly List<TelvelixAnimation> childs = new List<TelvelixAnimation>();
        /// <summary>
        /// Root of the member path; the MemberInfo getter starts its walk from this object.
        /// </summary>
        public GameObject gameObject;

        public float Duration;

        public float deltaTime
        {
            get;
            private set;
        }

        /// <summary>
        /// Phương thức đợi trước khi thực hiện hành động
        /// Trong Batch này sẽ không chứa Membername, Phương thức sẽ quan sát danh sách child để thực hiện công việc
        /// </summary>
        public BatchType BatchType;

        /// <summary>
        /// Đối tượng đang được sử dụng để animation
        /// </summary>
        public object currentObject
        {
            get;
            private set;
        }

        /// <summary>
        /// Giá trị của thuộc tính cũ
        /// </summary>
        public object currentValue
        {
            // Reads the current value from the field or property that MemberInfo found, on the
            // object that owns it. Any other MemberType gives null.
            get
            {
                // Each case reads MemberInfo before currentObject, and the first read of
                // MemberInfo sets currentObject, so the value comes from the object the path ended
                // on.
                switch (MemberType)
                {
                    case MemberTypes.All:
                        break;
                    case MemberTypes.Custom:
                        break;
                    case MemberTypes.Constructor:
                        break;
                    case MemberTypes.Event:
                        break;
                    case MemberTypes.Field:
                        FieldInfo field = MemberInfo as FieldInfo;
                        return field.GetValue(currentObject);
                    case MemberTypes.Method:
                        break;
                    case MemberTypes.NestedType:
                        break;
                    case MemberTypes.Property:
                        PropertyInfo property = MemberInfo as PropertyInfo;
                        return property.GetValue(currentObject, null);
                    case MemberTypes.TypeInfo:
                        break;
                    default:
                        break;
                }

                return null;
            }
        }

        /// <summary>
        /// Tên vùng nhớ. Hỗ trợ nhiều cấp : Cách nhau bởi dấu (/) EditorTransform/rotation/x
        /// </summary>
        public string MemberName;

        /// <summary>
        /// Loại vùng nhớ
        /// </summary>
        public MemberTypes MemberType;

        /// <summary>
        /// Cached lookup result. Only a non-null result is kept, so a failed resolution is tried
        /// again, with currentObject reset, on every access.
        /// </summary>
        private MemberInfo m_MemberInfo = null;
        /// <summary>
        /// Hành động cần được thực hiện trên vùng nhớ
        /// </summary>
        public MemberInfo MemberInfo
        {
            get
            {
                if (m_MemberInfo == null)
                {
                    try
                    {
                        // Example: "EditorTransform/rotation/x" splits into three names, and the
                        // last, "x", is the member to find. Empty segments are dropped, so "a//b"
                        // gives two names. An empty MemberName leaves no names, so indexing the
                        // last one throws, and the catch logs it.
                        string[] names = MemberName.Split(new char[] { '/' }, System.StringSplitOptions.RemoveEmptyEntries);
                        string memberName = names[names.Length - 1];
                        currentObject = gameObject;

                        {
                            FieldInfo fieldInfo = null;

                            // Only the middle segments are walked. The first segment is not looked
                            // up, and the walk begins at gameObject. For the example above, i runs
                            // once and reads the public field "rotation" from the GameObject. A
                            // path of one or two segments skips the loop. A missing field leaves
                            // fieldInfo null, so the next call throws and the getter returns null
                            // from the catch.
                            for (int i = 1; i < names.Length - 1; i++)
                            {
                                fieldInfo = currentObject.GetType().GetField(names[i]);
                                currentObject = fieldInfo.GetValue(currentObject);
                            }
                        }

                        // Only Field and Property are looked up, as public members of the current
                        // object's runtime type; every other MemberType leaves the cache null.
                        switch (MemberType)
                        {
                            case MemberTypes.All:
                                break;
                            case MemberTypes.Custom:
                                break;
                            case MemberTypes.Constructor:
                                break;
                            case MemberTypes.Event:
                                break;
                            case MemberTypes.Field:
                                m_MemberInfo = currentObject.GetType().GetField(memberName);
                                break;
                            case MemberTypes.Method:
                                break;
                            case MemberTypes.NestedType:
                                break;
                            case MemberTypes.Property:
                                m_MemberInfo = currentObject.GetType().GetProperty(memberName);
                                break;
                            case MemberTypes.TypeInfo:
                                break;
                            default:
                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Errors along the path are logged and not rethrown, so callers see only a
                        // null MemberInfo.
                        TelvelixLog.Exception(ex);
                    }
                }

                return m_MemberInfo;
            }
        }
        public object MemberValue;

        public string[] MemberArgs;

        /// <summary>
        /// Coroutine meant for StartCoroutine. A Batch step finishes right after launching its
        /// children and does not wait for them.
        /// </summary>
        public IEnumerator Update()
        {
            // Only a Single animation has a member; one that cannot be resolved stops here.
            if(BatchType == BatchType.Single && MemberInfo == null)
            {
                TelvelixLog.Error("'" + Enum.GetName(typeof(MemberTypes), MemberType) + " " + MemberName + "' invalidate");
                yield break;
            }

            switch (BatchType)
            {
                case BatchType.Batch:
                    // Every child's coroutine is started at once on the app.
                    for (int i = 0; i < childs.Count; i++)
                    {
                        // TelvelixApp.Instance must exist here. Each child runs as its own
                        // coroutine, so the children advance side by side.
                        TelvelixApp.Instance.StartCoroutine(childs[i].Update());
                    }
                    break;
                case BatchType.Sequence:
                    break;
                case BatchType.Single:
                    {
                        switch (MemberType)
                        {
                            case MemberTypes.All:
                                {
                                    
                                }
                                break;
                            case MemberTypes.Custom:
                                break;
                            case MemberTypes.Constructor:
                                break;
                            case MemberTypes.Event:
                                break;
                            case MemberTypes.Field:
                                {
                                    
                                }
                                break;
                            case MemberTypes.Method:
                                {
                                    
                                }
                                break;
                            case MemberTypes.NestedType:
                                break;
                            case MemberTypes.Property:
                                {
                                    
                                }
                                break;
                            case MemberTypes.TypeInfo:
                                break;
                            default:
                                break;
                        }
                    }
                    break;
                default:
                    break;
            }
        }
    }
}
