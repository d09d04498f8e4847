/*
 * Holds an ordered list of JSON values and converts them both ways: items come in through the Put
 * overloads or by parsing text with JSONReader, and go out through typed getters or
 * ToString(indent). Getters never throw for a bad index or type; they fall back to a default. Put
 * with an index inserts and shifts later items, while Put without one appends.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Reflection;

namespace Telvelix
{
	/// <summary>
	/// JSON Array
	/// 
	/// this class derive json protocol
	/// allow put and get object and handle value with type
	/// </summary>
	public class JSONArray : JSON
	{
		/// <summary>
		/// Items are stored as boxed primitives, strings, null, JSONObject or JSONArray; text
		/// parsed by JSONReader arrives with every scalar as a string, and null read as an empty
		/// string.
		/// </summary>
		private ArrayList Value = new ArrayList();

		public JSONArray() {}

		public JSONArray(string json) : this()
		{
			// The reader takes this array as its owner, so the opening '[' fills it in place;
			// final closes any containers still open and resets the reader.
			new JSONReader(this).Update(json).final<JSONArray>();
		} 

		public int Count {
			get { return Value.Count; }
		}

		public object this[int index] {
			get { return index >= 0 && index < Value.Count ? Value[index] : null; }
			// Setting through the indexer inserts at index instead of replacing, so index 0 on
			// ["a","b"] yields [value,"a","b"]; index may run from 0 to Count.
			set { Put(index, value); }
		}

		public void Clear()
		{
			Value.Clear();
		}

		public JSONArray Put(int index, string value)
		{
			Value.Insert(index, value);
			return this;
		}
		public JSONArray Put(int index, int value)
		{
			Value.Insert(index, value);
			return this;
		}
		public JSONArray Put(int index, long value)
		{
			Value.Insert(index, value);
			return this;
		}
		public JSONArray Put(int index, bool value)
		{
			Value.Insert(index, value);
			return this;
		}
		public JSONArray Put(int index, JSONObject jo)
		{
			Value.Insert(index, jo);
			return this;
		}
		public JSONArray Put(int index, JSONArray ja)
		{
			Value.Insert(index, ja);
			return this;
		}
		public JSONArray Put(int index, float value)
		{
			Value.Insert(index, value);
			return this;
		}
		public JSONArray Put(int index, double value)
		{
			Value.Insert(index, value);
			return this;
		}
		/// <summary>
		/// Stores obj as a JSON-ready value: primitives and strings as they are, enums as
		/// "TypeName.Member", arrays and other collections as a nested JSONArray, and class instances
		/// as a JSONObject of their public instance fields.
		/// </summary>
		public JSONArray Put(int name, object obj)
		{
			// String is tested here before the IEnumerable branch, since a string would otherwise
			// be stored as an array of its characters.
			if (obj == null || obj is JSONObject || obj is JSONArray || obj is string || obj is String)
			{
				Value.Insert(name, obj);
				return this;
			}
			Type type = obj.GetType();
			if (type.IsPrimitive)
			{
				Value.Insert(name, obj);
				return this;
			}
			if (type.IsEnum)
			{
				// An enum value Red of type Color is stored as the string "Color.Red".
				Value.Insert(name, type.Name + "." + Enum.GetName(type, obj));
				return this;
			}
			if (obj is IEnumerable)
			{
				// Each element goes through Put(object), so nested collections and class instances
				// are converted the same way.
				JSONArray items = new JSONArray();
				IEnumerable objs = (IEnumerable)obj;
				foreach(object o in objs)
				{
					items.Put(o);
				}
				Value.Insert(name, items);
				return this;
			}
			if (type.IsClass)
			{
				JSONObject jo = new JSONObject();
				// Fields marked NonSerialized are skipped, and properties are not read.
				FieldInfo[] field_infos = type.GetFields(BindingFlags.Public | BindingFlags.Instance);
				foreach (FieldInfo field_info in field_infos)
				{
					if (field_info.IsNotSerialized || field_info.IsStatic)
						continue;
					jo.Put(field_info.Name, field_info.GetValue(obj));
				}
				Value.Insert(name, jo);
				return this;
			}
			// Remaining value types that are neither primitive nor enum, decimal among them, are
			// stored unchanged.
			Value.Insert(name, obj);
			return this;
		}
		
		public JSONArray Put(string value)
		{
			Value.Add(value);
			return this;
		}
		public JSONArray Put(int value)
		{
			Value.Add(value);
			return this;
		}
		public JSONArray Put(long value)
		{
			Value.Add(value);
			return this;
		}
		public JSONArray Put(bool value)
		{
			Value.Add(value);
			return this;
		}
		public JSONArray Put(JSONObject jo)
		{
			Value.Add(jo);
			return this;
		}
		public JSONArray Put(JSONArray ja)
		{
			Value.Add(ja);
			return this;
		}
		public JSONArray Put(object obj)
		{
			Put(Count, obj);
			return this;
		}

		public object GetObject(int index, object def = null)
		{
			return index >= 0 && index < Count ? Value[index] : def;
		}
		public string GetString(int index, string def = "")
		{
			object o = GetObject(index);
			// Non-string items return their ToString text, so a stored number 5 gives "5".
			return o == null ? def : o is string ? (string)o : o.ToString();
		}
		public bool GetBool(int index, bool def = false)
		{
			object o = GetObject(index);
			// Text such as "True" or "false" parses; any item that fails to parse, or an index out
			// of range, yields def.
			try {
				return o == null ? def : o is bool ? (bool)o : bool.Parse(o.ToString());
			} catch (Exception) {}
			return def;
		}

		public int GetInt(int index, int def = 0)
		{
			object o = GetObject(index);
			try {
				// Reader values are strings, so "42" parses to 42; a long above int.MaxValue or
				// text such as "4.5" fails to parse and returns def.
				return o == null ? def : o is int ? (int)o : int.Parse(o.ToString());
			} catch (Exception) {}
			return def;
		}
		public long GetLong(int index, long def = 0L)
		{
			object o = GetObject(index);
			try {
				return o == null ? def : o is long ? (long)o : long.Parse(o.ToString());
			} catch (Exception) {}
			return def;
		}
		public float GetFloat(int index, float def = 0f)
		{
			object o = GetObject(index);
			try {
				// Text is parsed in the invariant culture, so "1.5" reads as 1.5 whatever the
				// machine's locale.
				return o == null ? def : o is float ? (float)o : float.Parse(o.ToString(), CultureInfo.InvariantCulture);
			} catch (Exception) {}
			return def;
		}
		public double GetDouble(int index, double def = 0d)
		{
			object o = GetObject(index);
			try {
				return o == null ? def : o is double ? (double)o : double.Parse(o.ToString(), CultureInfo.InvariantCulture);
			} catch (Exception) {}
			return def;
		}
		public JSONObject GetJSONObject(int index, JSONObject def = null)
		{
			object o = GetObject(index);
			return o == null ? def : o is JSONObject ? (JSONObject)o : def;
		}
		public JSONArray GetJSONArray(int index, JSONArray def = null)
		{
			object o = GetObject(index);
			return o == null ? def : o is JSONArray ? (JSONArray)o : def;
		}
		
		internal override string ToString(string indent)
		{
			// A null indent gives compact output such as [1,"a"]; any other indent puts each item
			// on its own line, one STR_INDENT deeper than indent, with the closing bracket on a
			// line at indent.
			string content = string.Empty, out_indent = string.Empty, inner_indent = string.Empty;
			if (indent != null) {
				inner_indent = indent + STR_INDENT;
				out_indent = "\r\n" + inner_indent;
				indent = "\r\n" + indent;
			}
			foreach (object item in Value)
			{
				// The comma goes before every item except the first, which is recognised by
				// content still being empty.
				content += (string.IsNullOrEmpty(content) ? string.Empty : ",") + out_indent;
				if (item == null) {
					content += "null";
				} else if (item is bool) {
					content += (bool)item ? "true" : "false";
				} else if (item is string) {
					content += wrapString(item.ToString());
				} else if (item is JSON) {
					content += (item as JSON).ToString(inner_indent);
				} else {
					// Numbers print in the invariant culture, with a decimal point.
					content += Convert.ToString(item, CultureInfo.InvariantCulture);
				}
			}
			return "[" + content + indent + "]";
		}
	}
}
