/*
 * A small JSON model made of an abstract JSON base and JSONObject, a keyed map whose values are
 * null, strings, bools, numbers or nested JSON. ToJSON and FromJSON convert between these and
 * plain objects by reflection over public instance fields, and store the class's full name under
 * "class-type" so the same type can be rebuilt. Typed getters convert stored values back and
 * return a default when the key is missing or parsing fails. Text output puts keys and strings in
 * single quotes and is either compact or indented eight spaces per level.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.Remoting;

namespace Telvelix
{
    /** JSON */
    public abstract class JSON
    {

        /// <summary>
        /// A null indent means compact output; any other string is the current line prefix, and
        /// each nesting level adds STR_INDENT.
        /// </summary>
        internal abstract string ToString(string indent);

        internal static string STR_INDENT = "        ";

        protected JSON()
        {

        }

        public override string ToString()
        {
            return ToString(false);
        }

        public string ToString(bool indent)
        {
            // true starts pretty printing with no indent and false selects compact output. For
            // example, the compact text {'a':1} prints indented as a line break, eight spaces,
            // 'a':1, another line break and a closing brace.
            return ToString(indent ? string.Empty : null);
        }
        

        /// <summary>
        /// The checks run in this order: null gives def, a T is returned as is, arrays and other
        /// enumerables become a JSONArray, and any other class becomes a JSONObject; structs and
        /// primitives give def. When T is JSONObject, an enumerable input gives null rather than
        /// def, because the JSONArray fails the as-cast; a string counts as enumerable here.
        /// </summary>
        public static T ToJSON<T>(object obj, T def = null) where T : JSON
        {
            if (obj == null)
                return def;
            if (obj is T)
                return obj as T;

            Type type_obj = obj.GetType();
            if (type_obj.IsArray)
            {
                Array arr = obj as Array;
                JSONArray ja = new JSONArray();
                for (int i = 0; i < arr.Length; i++)
                    ja.Put(arr.GetValue(i));
                return ja as T;
            }

            IEnumerator ie = obj as IEnumerator;
            if (ie == null && typeof(IEnumerable).IsAssignableFrom(type_obj))
            {
                ie = ((IEnumerable)obj).GetEnumerator();
            }
            if (ie != null)
            {
                JSONArray ja = new JSONArray();
                try { ie.Reset(); } catch (NotSupportedException) { } // an iterator block cannot restart
                while (ie.MoveNext())
                    ja.Put(ie.Current);
                return ja as T;
            }

            if (type_obj.IsClass)
            {
                JSONObject jo = new JSONObject();
                // Lets FromJSON rebuild the same type when it is called without a target object.
                jo.Put("class-type", type_obj.FullName);

                // GetFields returns only public fields, so properties, including auto-properties,
                // and private fields are left out.
                FieldInfo[] fis = type_obj.GetFields();
                foreach (FieldInfo field in fis)
                {
                    if (field.IsStatic)
                        continue;

                    string name = field.Name;
                    object[] attr = field.GetCustomAttributes(typeof(TelvelixSerializeAttribute), true);
                    if (attr != null && attr.Length > 0)
                    {
                        // When several attributes apply, the last one decides: serializable false
                        // drops the field, and a non-empty name replaces the key.
                        TelvelixSerializeAttribute rsa = attr[attr.Length - 1] as TelvelixSerializeAttribute;
                        if(!rsa.serializable)
                            continue;

                        name = string.IsNullOrEmpty(rsa.name) ? field.Name : rsa.name;
                    }

                    // Put converts nested values, so a field that holds another class object is
                    // serialized by calling back into ToJSON.
                    jo.Put(name, field.GetValue(obj));
                }
                return jo as T;
            }
            return def;
        }

        /// <summary>
        /// Fills obj from json, or creates the target when obj is null. A JSONObject names its type
        /// under class-type, and that type must exist in this assembly and have a parameterless
        /// constructor; a JSONArray gets an object array of the same length. A null json returns
        /// obj unchanged.
        /// </summary>
        public static object FromJSON(JSON json, object obj = null)
        {
            if (json == null)
                return obj;

            if (obj == null)
            {
                if (json is JSONObject)
                    // Only a type of the game's own assembly may be named.
                    obj = Activator.CreateInstance(typeof(JSON).Assembly.GetType((json as JSONObject).GetString("class-type", string.Empty), true));
                else
                    obj = new object[(json as JSONArray).Count];
            }
            Type type_obj = obj.GetType();
            if (type_obj.IsArray)
            {
                JSONArray ja = json as JSONArray;
                object[] arr = obj as object[];
                // Elements are copied as stored, so nested JSONObject or JSONArray values stay as
                // JSON and are not turned into objects.
                for (int i = 0; i < ja.Count; i++)
                    arr[i] = ja.GetObject(i);
                return arr;
            }


            if (type_obj.IsClass)
            {
                JSONObject jo = json as JSONObject;
                FieldInfo[] fis = type_obj.GetFields();
                foreach (FieldInfo field in fis)
                {
                    if (field.IsStatic)
                        continue;

                    string name = field.Name;
                    object[] attr = field.GetCustomAttributes(typeof(TelvelixSerializeAttribute), true);
                    if (attr != null && attr.Length > 0)
                    {
                        TelvelixSerializeAttribute rsa = attr[attr.Length - 1] as TelvelixSerializeAttribute;
                        if (!rsa.serializable)
                            continue;

                        name = string.IsNullOrEmpty(rsa.name) ? field.Name : rsa.name;
                    }

                    // A key missing from the JSON gives null, and that null is written into the
                    // field.
                    object value = jo.GetObject(name);
                    // A nested object becomes the field's class; parsed text holds numbers and bools as strings.
                    if (value is JSON && !field.FieldType.IsInstanceOfType(value)) value = FromJSON((JSON)value, field.GetValue(obj));
                    else if (value is string && field.FieldType.IsPrimitive) value = Convert.ChangeType(value, field.FieldType, CultureInfo.InvariantCulture);
                    // For example, a JSON entry "42" for an int field arrives here as the int 42
                    // after Convert.ChangeType.
                    field.SetValue(obj, value);
                }
                return obj;
            }
            // A target that is neither an array nor a class, such as a struct, is not filled, and
            // json itself is returned.
            return json;
        }

        protected string wrapString(string s)
        {
            // Backslashes are doubled first so that the escapes added afterwards are not doubled
            // again: a\b becomes 'a\\b' and it's becomes 'it\'s'.
            return "'" + s.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\r", "\\r").Replace("\n", "\\n") + "'";
        }
       
    }

    /**
     * RJSONObject is can be <code>JSONObject[name] = value</code> and <code>value = JSONObject[name] </code>
     */
    public class JSONObject : JSON
    {
        private TelvelixMap<string, object> Value = new TelvelixMap<string, object>(true, true, null);
        public JSONObject()
        {

        }
        public JSONObject(string json)
            : this()
        {
            new JSONReader(this).Update(json).final<JSONObject>();
        }
        public int Count
        {
            get
            {
                return Value.Count;
            }
        }
        public ICollection Keys
        {
            get
            {
                return Value.Keys;
            }
        }

        public object this[string name]
        {
            get
            {
                return Value.GetValue(name);
            }
            set
            {
                // Assignment goes through Put(object), so collections, enums and class objects are
                // converted instead of being stored raw.
                Put(name, value);
            }
        }

        public bool hasKey(string name)
        {
            return Value.ContainsKey(name);
        }

        public void Clear()
        {
            Value.Clear();
        }

        public object Remove(string name, object def = null)
        {
            return Value.Remove(name, def);
        }




        public JSONObject PutNull(string name)
        {
            Value.Add(name, null);
            return this;
        }

        public JSONObject Put(string name, string value)
        {
            Value.Add(name, value);
            return this;
        }
        public JSONObject Put(string name, int value)
        {
            Value.Add(name, value);
            return this;
        }
        public JSONObject Put(string name, long value)
        {
            Value.Add(name, value);
            return this;
        }
        public JSONObject Put(string name, bool value)
        {
            Value.Add(name, value);
            return this;
        }
        public JSONObject Put(string name, float value)
        {
            Value.Add(name, value);
            return this;
        }
        public JSONObject Put(string name, double value)
        {
            Value.Add(name, value);
            return this;
        }
        public JSONObject Put(string name, JSONObject jo)
        {
            Value.Add(name, jo);
            return this;
        }
        public JSONObject Put(string name, JSONArray ja)
        {
            Value.Add(name, ja);
            return this;
        }
        public JSONObject Put(string name, object obj)
        {
            // Values already in JSON form, strings and null are stored unchanged.
            if (obj == null
                || obj is JSONObject
                || obj is JSONArray
                || obj is string)
            {
                Value.Add(name, obj);
                return this;
            }

            Type type_obj = obj.GetType();
            if (type_obj.IsPrimitive)   // if isPrimitive, that means it's a number
            {
                // bool and char also pass this test and are stored unchanged.
                Value.Add(name, obj);
                return this;
            }

            if (type_obj.IsEnum)
            {
                // Stored as text; for example, member Red of enum Game.Color becomes
                // "Game.Color.Red".
                Value.Add(name, type_obj.FullName + "." + Enum.GetName(type_obj, obj));
                return this;
            }

            // Strings were handled above, so this step turns other collections into a JSONArray
            // one element at a time.
            if (obj is IEnumerable)
            {
                JSONArray ja = new JSONArray();
                IEnumerable arr = (IEnumerable)obj;
                foreach (object o in arr)
                {
                    ja.Put(o);
                }
                Value.Add(name, ja);
                return this;
            }

            // A generic struct such as KeyValuePair also reaches this step, but ToJSON returns
            // null for types that are not classes, so null is stored.
            if (type_obj.IsGenericType
                || type_obj.IsClass)
            {
                Value.Add(name, ToJSON<JSONObject>(obj, null));
                return this;
            }
            // Remaining structs such as decimal or DateTime are stored as they are and written
            // later with Convert.ToString.
            Value.Add(name, obj);
            return this;
        }

        public object GetObject(string name, object def = null)
        {
            // A missing key gives def, while a key stored with null gives null, which the typed
            // getters below also treat as missing.
            if (!Value.ContainsKey(name))
                return def;
            return Value.GetValue(name);
        }
        public string GetString(string name, string def = "")
        {
            var v = GetObject(name);
            if (v == null)
                return def;
            if (v is string)
                return (string)v;
            // Values that are not strings come back as their ToString; for example, 5 gives "5"
            // and a nested JSONObject gives compact JSON text.
            return v.ToString();
        }
        public bool GetBool(string name, bool def = false)
        {
            var v = GetObject(name);
            if (v == null)
                return def;
            if (v is bool)
                return (bool)v;
            try
            {
                // bool.Parse ignores case, so "True" works, but "1" fails and returns def.
                return bool.Parse(v.ToString());
            }
            catch (Exception ex)
            {
            }
            return def;
        }
        public int GetInt(string name, int def = 0)
        {
            var v = GetObject(name);
            if (v == null)
                return def;
            if (v is int)
                return (int)v;
            try
            {
                // Other values are parsed from their text in the current culture: a stored long 5
                // gives 5, while 1.5 or 3000000000 fail and return def.
                return int.Parse(v.ToString());
            }
            catch (Exception ex)
            {
            }
            return def;
        }
        public long GetLong(string name, long def = 0L)
        {
            var v = GetObject(name);
            if (v == null)
                return def;
            if (v is long)
                return (long)v;
            try
            {
                // Same fallback as GetInt; an int stored by Put(int) is not a long, so it goes
                // through this parse step.
                return long.Parse(v.ToString());
            }
            catch (Exception ex)
            {
            }
            return def;
        }
        public float GetFloat(string name, float def = 0f)
        {
            var v = GetObject(name);
            if (v == null)
                return def;
            if (v is float)
                return (float)v;
            try
            {
                // Parsing with the invariant culture reads "2.5" as 2.5 whatever the device locale
                // is.
                return float.Parse(v.ToString(), CultureInfo.InvariantCulture);
            }
            catch (Exception ex)
            {
            }
            return def;
        }
        public double GetDouble(string name, double def = 0f)
        {
            var v = GetObject(name);
            if (v == null)
                return def;
            if (v is double)
                return (double)v;
            try
            {
                return double.Parse(v.ToString(), CultureInfo.InvariantCulture);
            }
            catch (Exception ex)
            {
            }
            return def;
        }
        public JSONObject GetJSONObject(string name, JSONObject def = null)
        {
            var v = GetObject(name);
            if (v == null)
                return def;
            if (v is JSONObject)
                return (JSONObject)v;

            // Values that are not objects go through ToJSON, so a stored number or string gives
            // null here, not def.
            var jo = ToJSON<JSONObject>(v, null);
            return jo;
        }
        public JSONArray GetJSONArray(string name, JSONArray def = null)
        {
            var v = GetObject(name);
            if (v == null)
                return def;
            if (v is JSONArray)
                return (JSONArray)v;
            return def;
        }



        internal override string ToString(string indent)
        {
            string result = string.Empty;
            string split = string.Empty;
            String newIndent = null;
            // In pretty mode each key goes on its own line one level deeper, and the closing brace
            // returns to the caller's indent.
            if (indent != null)
            {
                newIndent = indent + STR_INDENT;
                split = "\r\n" + newIndent;
                indent = "\r\n" + indent;
            }

            ICollection Keys = Value.Keys;
            foreach (String key in Keys)
            {
                object obj = Value.GetValue(key);
                result += (string.IsNullOrEmpty(result) ? string.Empty : ",") + split + wrapString(key) + ":";

                if (obj == null)
                {
                    result += "null";
                }
                else if (obj is bool)
                {
                    result += ((bool)obj) ? "true" : "false";
                }
                else if (obj is String)
                {
                    result += wrapString(obj.ToString());
                }
                else if (obj is JSON)
                {
                    // Nested values get the deeper indent, or null in compact mode, so nesting
                    // stays consistent.
                    result += ((JSON)obj).ToString(newIndent);
                }
                else
                {
                    // Numbers use the invariant culture, so 1.5 is written as 1.5 even where the
                    // locale uses a decimal comma.
                    result += Convert.ToString(obj, CultureInfo.InvariantCulture);
                }
            }
            // An empty object gives {} in compact mode, and in pretty mode an opening brace, a
            // line break and a closing brace.
            return "{" + result + indent + "}";
        }

    }
}
