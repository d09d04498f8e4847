using UnityEngine;
using System.Reflection;
using System;

namespace Telvelix
{
    public class TelvelixObject
    {

        public virtual bool FomJSONObject(JSONObject jo)
        {
            return true;
        }

        /// <summary>
        /// Writes "class-type" with the full type name, then each public field. A field marked
        /// TelvelixSerializeAttribute follows its last instance: skipped when not serializable, renamed
        /// by a non-empty name, and kept even if static or NonSerialized. Unmarked static or
        /// NonSerialized fields are skipped.
        /// </summary>
        public virtual JSONObject ToJSONObject(JSONObject jo = null)
        {

            if (jo == null) { jo = new JSONObject(); }
            Type type = this.GetType();
            jo.Put("class-type", type.FullName);

            FieldInfo[] fieldInfos = type.GetFields();
            foreach (var fi in fieldInfos)
            {
                string name = fi.Name;
                object[] attrs = fi.GetCustomAttributes(typeof(TelvelixSerializeAttribute), true);
                if (attrs != null && attrs.Length > 0)
                {
                    TelvelixSerializeAttribute s_attr = attrs[attrs.Length - 1] as TelvelixSerializeAttribute;
                    if (!s_attr.serializable)
                    {
                        continue;
                    }

                    if (!string.IsNullOrEmpty(s_attr.name))
                    {
                        name = s_attr.name;
                    }
                }
                else if (fi.IsNotSerialized || fi.IsStatic)
                {
                    continue;
                }

                jo.Put(name, fi.GetValue(this));
            }

            return jo;
        }

        /// <summary>
        /// Lets "if (obj)" test for null. TelvelixObject does not overload ==, so the comparison inside
        /// is by reference and cannot recurse.
        /// </summary>
        public static implicit operator bool(TelvelixObject exists)
        {
            return exists != null;
        }
    }

    public static class SetPropertyUtility
    {
        public static bool SetColor(ref Color currentValue, Color newValue)
        {
            if (currentValue.r == newValue.r && currentValue.g == newValue.g &&
                currentValue.b == newValue.b && currentValue.a == newValue.a)
                return false;

            currentValue = newValue;
            return true;
        }

        public static bool SetStruct<T>(ref T currentValue, T newValue) where T : struct
        {
            if (currentValue.Equals(newValue))
                return false;

            currentValue = newValue;
            return true;
        }

        public static bool SetClass<T>(ref T currentValue, T newValue) where T : class
        {
            if ((currentValue == null && newValue == null) || (currentValue != null && currentValue.Equals(newValue)))
                return false;

            currentValue = newValue;
            return true;
        }
    }
}
