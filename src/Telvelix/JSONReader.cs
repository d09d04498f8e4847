using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Telvelix
{
	/// <summary>
	/// JSON Reader
	/// 
	/// use to read plain text and serialize to JSON target
	/// </summary>
	public class JSONReader
	{
		private int pos = 0, lastPos = 0;
		private bool isOwner = false, isEndOfValue = false;
		private List<object> jStack = new List<object>();
		private List<string> jStackKey = new List<string>();
		internal object jSON = null;

		private string jKey = null;
		private string jStr = string.Empty;
		
		public JSONReader() {}

		public JSONReader(JSON owner) 
		{
			jSON = owner;
			isOwner = (jSON != null);
		}
		/// <summary>
		/// Text is appended to what is already buffered, so a document may arrive in pieces;
		/// parsing stops quietly at the end of the buffer and resumes on the next call.
		/// </summary>
		public JSONReader Update(string json)
		{
			jStr += json;
			if (isEndOfValue) { // the last text ended after a value
				isEndOfValue = false;
				skipEndOfValue();
			}
			
			char c = skipSpace();
			if (c == 0) // end of text
				return this;
			
			if (jSON != null && !isOwner)
				--pos; // resumes: the loop reads this character
			else if (c == '{' || c == '[')
			{
				if (isOwner == false) {
					OnOpenObject(c == '{');
				} else if ((c == '{' && (jSON is JSONObject)) || (c == '[' && (jSON is JSONArray))) {
					isOwner = false;
				} else {
					OnError("Invalidate open tag");
				}
			} 
			if (jSON == null) {
				OnError("Invalidate open tag");
				return this;
			}
			
			while(true)
			{
				lastPos = pos;
				
				if (jSON is JSONObject)
				{
					c = skipSpace();
					if (c == 0) // end of text
						return this.OnEndOfFile<JSONReader>(this); 
					if (IsCloseCurrentObject(c))
					{
						OnCloseCurrentObject();
						skipEndOfValue();
						continue;
					}
					if (c == '"' || c == '\'') {
						jKey = readString(c);
						if (jKey == null) // end of text inside the key
							return this.OnEndOfFile<JSONReader>(this); 
						errorIf(string.IsNullOrEmpty(jKey), "Key is null or not found");
						c = skipSpace();
						if (c == 0) // end of text
							return this.OnEndOfFile<JSONReader>(this); 
						errorIf(c != ':', "Missing ':' for key-value pair");
					} else {
						OnError("Key not found");
					}
				}
				
				c = skipSpace();
				if (c == 0) // end of text
					return this.OnEndOfFile<JSONReader>(this); 
				if (IsCloseCurrentObject(c))
				{
					// An empty slot such as "a:}" stores an empty string; "[]" and "[1,]" add no item.
					--pos;
					if (jSON is JSONObject) PutValue(string.Empty); else skipEndOfValue();
					continue;
				}
				if (c == ',') {
					PutValue(string.Empty);
					continue;
				}

				if (c == '"' || c == '\'') {
					string text = readString(c);
					if (text == null) // end of text inside the string
						return this.OnEndOfFile<JSONReader>(this); 
					PutValue(text);
					continue;
				}
				if (IsNumber(c)) {
					// Steps back so readNum sees the first character, including a sign.
					--pos;
					string num = readNum();
					if (num == null) // end of text inside the number
						return this.OnEndOfFile<JSONReader>(this); 
					PutValue(num);
					continue;
				}
				if (c == '[' || c == '{') {
					OnOpenObject(c == '{');
					continue;
				}
				c = char.ToUpper(c);
				if (c == 'N' || c == 'T' || c == 'F') {
					--pos;
					// Needs at least one character after the word; before it, waits for more text.
					if ((pos + (c == 'F' ? 5 : 4)) >= jStr.Length)
						return this.OnEndOfFile<JSONReader>(this); 
					string text = string.Empty;
					if ((pos + 4) < jStr.Length) 
					{
						text = jStr.Substring(pos, 4).ToLower();
						if (text == "fals" && (pos + 5) < jStr.Length && char.ToLower(jStr[pos + 4]) == 'e')
							text = "false";
						if (text == "null" || text == "true" || text == "false")
						{
							pos += text.Length;
							// A JSON null is stored as an empty string, not as null.
							PutValue(text == "null" ? string.Empty : text);
							continue;
						}
					}
					OnError("Invalidate value");
				} else {
					OnError("Invalidate value");
				}
			}
		}
		public char CurrentChar { get { return (pos >= 0 && pos < jStr.Length) ? jStr[pos] : '\0'; } }

		public void skipEndOfValue() {
			char c = skipSpace();
			if (c == ',')
				return;
			if (c == '\0') {
				lastPos = pos; // the value is complete; the next Update goes on after it
				isEndOfValue = this.OnEndOfFile<bool>(true);
			}
			else if (c == '}' || c == ']') {
				if (IsCloseCurrentObject(c)) {
					OnCloseCurrentObject();
					skipEndOfValue();
				} else {
					OnError("Invalidate close tag");
				}
			} else {
				OnError("Invalidate value");
			}
		}
		private T OnEndOfFile<T>(T result) {
			pos = lastPos; // a value cut off by the end of the text is read again with the next text
			return result;
		}
		/// <summary>
		/// Closes any objects still open, returns the root and clears the buffer for reuse.
		/// </summary>
		public T final<T>() where T : JSON
		{
			while (jStack.Count > 0) {
				OnCloseCurrentObject();
			}
			object json = jSON;
			reset();
			return (T)json;
		}
		public JSONReader reset() {
			pos = lastPos = 0;
			jSON = null;
			jStack.Clear();
			jStackKey.Clear();
			isEndOfValue = false;
			jKey = jStr = string.Empty;
			return this;
		}

		private string readString(char sc)
		{
			char lc = ' ';
			int cpos = pos;
			for (; cpos < jStr.Length; ++cpos) {
				char c = jStr[cpos];
				// A quote preceded by a backslash does not end the string; an escaped backslash
				// escapes nothing.
				if (c == '\0' || (c == sc && lc != '\\'))
					break;
				lc = (lc == '\\') ? ' ' : c;
			}
			if (cpos >= jStr.Length) // end of text before the closing quote
				return null;
			// Undoes JSON.wrapString's escapes: \r, \n, and any other character after a backslash.
			string text = (cpos > pos) ? Regex.Replace(jStr.Substring(pos, cpos - pos), @"\\(.)", m => m.Groups[1].Value == "r" ? "\r" : m.Groups[1].Value == "n" ? "\n" : m.Groups[1].Value, RegexOptions.Singleline) : string.Empty;
			// Skips past the closing quote.
			pos = cpos + 1;
			return text;
		}
		private string readNum() {
			bool b_ponit = false, b_exp = false;
			int cpos = pos;
			for (; cpos < jStr.Length; ++cpos) {
				char c = jStr[cpos];
				if (c == '.') {
					// A second '.' or exponent marker throws; other malformed numbers such as
					// "1-2" are kept as text.
					if (b_ponit) OnError(string.Empty); else b_ponit = true;
				} else if (c == 'e' || c == 'E') {
					if (b_exp) OnError(string.Empty); else b_exp = true;
				} else if (IsNumber(c) == false) {
					break;
				}
			}
			if (cpos >= jStr.Length) // end of text: the number may go on in the next text
				return null;
			string text = (cpos > pos) ? jStr.Substring(pos, cpos - pos) : string.Empty;
			pos = cpos;
			return text;
		}
		private char skipSpace()
		{
			while (pos < jStr.Length)
			{
				char c = jStr[pos];
				// A backslash outside a string is dropped and the next character is read as usual.
				if (c == '\\') {
					++pos; // ignore '\' character
					if (pos < jStr.Length) {
						c = jStr[pos];
					} else {
						OnError("Invalidate '\\' character");
					}
				}
				if (IsSpace(c) == false) {
					++pos;
					return c;
				}
				++pos;
			}
			return '\0';
		}
		private bool IsNumber(char c) { return (c >= '0' && c <= '9') || c == '+' || c == '-' || c == '.' || c == 'e' || c == 'E'; }
		private bool IsSpace(char c) { return c == ' ' || c == '\t' || c == '\v' || c == '\n' || c == '\r'; }
		private bool IsCloseCurrentObject(char c) { 
			return (c == '}' && jSON is JSONObject) || (c == ']' && jSON is JSONArray);
		}
		private void OnOpenObject(bool is_object) {
			object child = (is_object) ? (JSON)new JSONObject() : new JSONArray();
			if (jSON == null) {
				jSON = child;
			} else {
				jStack.Add(jSON);
				// Saves the key under which the child will be stored in the parent when it closes.
				jStackKey.Add(jKey);
				jSON = child;
				jKey = string.Empty;
			}
		}
		private void OnCloseCurrentObject() {
			if (jStack.Count <= 0) 
				return;
			object parent = jStack[jStack.Count - 1];
			jStack.RemoveAt(jStack.Count - 1);
			string name = jStackKey[jStackKey.Count - 1];
			jStackKey.RemoveAt(jStackKey.Count - 1);
			if (parent is JSONArray)
				((JSONArray)parent).Put(jSON);
			else
				((JSONObject)parent).Put(name, jSON);
			jKey = name;
			jSON = parent;
		}
		private void PutValue(string value) {
			if (jSON is JSONObject)
				((JSONObject)jSON).Put(jKey, value);
			else
				((JSONArray)jSON).Put(value);
			skipEndOfValue();
		}
		protected void OnError(string msg) {
			// The message shows up to 20 characters, starting 10 before the failing position.
			int cpos = (pos > 10 ? pos - 10 : 0), length = (pos + 20 < jStr.Length ? 20 : jStr.Length - cpos);
			string text = (length > 0) ? jStr.Substring(cpos, length) : string.Empty;
			throw new Exception("JSONReader error near '" + text + "' " + msg);
		}
		protected bool errorIf(bool request, string msg) {
			if (request)
				OnError(msg);
			return request;
		}
	}
}
