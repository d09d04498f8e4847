/*
 * Declares marker attributes whose settings are read by code not shown here: per-member Inspector
 * display options, a class-level switch for custom Inspector drawing, GUI binding with an optional
 * path, a serialization flag with an optional name, and a Unity property attribute for an RGBA
 * picker. Each attribute only copies its constructor arguments into readonly fields and does no
 * work itself. Unset strings are given as string.Empty rather than null, so readers can test for
 * emptiness without a null check.
 */
using System;
using UnityEngine;

namespace Telvelix
{
    /// <summary>
    /// 自定义Inspector属性
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method | AttributeTargets.Event, Inherited = true, AllowMultiple = false)]
    public class InspectorAttribute : Attribute
    {
        /// <summary>
        /// 是否显示
        /// </summary>
        public readonly bool IsDisplay;
        /// <summary>
        /// 是否只读
        /// </summary>
        public readonly bool IsReadonly;

        /// <summary>
        /// 在Inspector中显示该字段名
        /// </summary>
        public readonly string DisplayName;
        /// <summary>
        /// 所在组名 无则默认
        /// </summary>
        public readonly string GroupName;
        /// <summary>
        /// 默认值
        /// </summary>
        public readonly object DefaultValue;



        /// <summary>
        /// Every public constructor chains here. The bool-only form gives empty names, no default
        /// and not read-only, while both string forms force IsDisplay to true. With two string
        /// arguments, overload resolution picks the displayName/groupName form, because the exact
        /// string match beats converting to object. To pass a string as the default value, cast it
        /// to object or use a named argument, so the groupName form is chosen.
        /// </summary>
        private InspectorAttribute(bool display, string disPlayName, string groupName, object DefaultValue, bool _readonly)
        {
            this.IsDisplay = display;
            this.DisplayName = disPlayName;
            this.GroupName = groupName;
            this.IsReadonly = _readonly;
            this.DefaultValue = DefaultValue;
        }

        /// <summary>
        /// 是否显示在Inspector面板(该名称则为字段默认名称)
        /// </summary>
        /// <param name="display">是否显示</param>
        public InspectorAttribute(bool display) : this(display, string.Empty, string.Empty, null, false)
        {
        }
        /// <summary>
        /// (默认显示)自定义显示在Inspector的名称
        /// </summary>
        /// <param name="displayName">显示在Inspector面板的名称</param>
        /// <param name="groupName">所在组名</param>
        /// <param name="defaultValue">默认值</param>
        /// <param name="_readonly">是否只读</param>
        public InspectorAttribute(string displayName, string groupName, object defaultValue = null, bool _readonly = false) : this(true, displayName, groupName, defaultValue, _readonly) { }
        /// <summary>
        /// (默认显示)自定义显示在Inspector的组名
        /// </summary>
        /// <param name="groupName">所在组名,默认为字段名</param>
        /// <param name="defaultValue">默认值</param>
        /// <param name="_readonly">是否只读</param>
        public InspectorAttribute(string groupName, object defaultValue = null, bool _readonly = false) : this(true, string.Empty, groupName, defaultValue, _readonly)
        {

        }
    }

    /// <summary>
    /// 当前类是否启用inspector自定义
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = false)]
    public class DefaultInspectorAttribute : Attribute
    {
        /// <summary>
        /// 是否启用
        /// </summary>
        public readonly bool defaultInspector;
        /// <param name="defaultInspector">是否启用,默认true</param>
        public DefaultInspectorAttribute(bool defaultInspector = true)
        {
            // With no argument, [DefaultInspector] means enabled, since the parameter defaults to
            // true.
            this.defaultInspector = defaultInspector;
        }
    }

    /// <summary>
    /// 绑定到GUI系统
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public class GUIAttribute : Attribute
    {
        public readonly string path;
        public readonly bool bind;
        /// <summary>
        /// Without a path, path is string.Empty, so a reader can tell "bind with no path" by an
        /// empty check.
        /// </summary>
        public GUIAttribute(bool bind) : this(bind, string.Empty) { }

        /// <summary>
        /// AttributeUsage allows this on a class or a field, once per target, and it is inherited
        /// by subclasses.
        /// </summary>
        public GUIAttribute(bool bind, string path)
        {
            this.bind = bind;
            this.path = path;
        }
    }

    /// <summary>
    /// 自定义新的可序列化属性
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public class TelvelixSerializeAttribute : Attribute
    {
        /// <summary>
        /// 是否可序列化
        /// </summary>
        public readonly bool serializable;
        public readonly string name;
        /// <summary>
        /// Without a name, name is string.Empty rather than null.
        /// </summary>
        public TelvelixSerializeAttribute(bool serializable) : this(serializable, string.Empty)
        {
        }
        public TelvelixSerializeAttribute(bool serializable, string name)
        {
            this.serializable = serializable;
            this.name = name;
        }
    }

    /// <summary>
    /// 一个Vector4(RGBA)的拾色器
    /// </summary>
    public class RGBAInspectorAttribute : PropertyAttribute
    {
        /// <summary>
        /// 是否启用RGBA
        /// </summary>
        public readonly bool enable;

        /// <summary>
        /// Deriving from UnityEngine.PropertyAttribute lets a PropertyDrawer registered for this
        /// type draw the field; the constructor takes no settings.
        /// </summary>
        public RGBAInspectorAttribute()
        {
        }
    }

}
