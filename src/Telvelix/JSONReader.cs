using System;
using System.Collections.Generic;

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
		private bool isOwner = false;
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
			
			char c = skipSpace();
			if (c == 0) // end of text
				return this;
			
			if (c == '{' || c == '[')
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
						skipEndOfValue();
						continue;
					}
					if (c == '"' || c == '\'') {
						jKey = readString(c);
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
					// An empty slot such as "a:," or "[1,]" stores an empty string.
					PutValue(string.Empty);
					continue;
				}
				if (c == ',') {
					PutValue(string.Empty);
					continue;
				}

				if (c == '"' || c == '\'') {
					PutValue(readString(c));
					continue;
				}
				if (IsNumber(c)) {
					// Steps back so readNum sees the first character, including a sign.
					--pos;
					PutValue(readNum());
					continue;
				}
				if (c == '[' || c == '{') {
					OnOpenObject(c == '{');
					continue;
				}
				c = char.ToUpper(c);
				if (c == 'N' || c == 'T' || c == 'F') {
					--pos;
					string text = string.Empty;
					// Needs at least one character after the word, so a bare "true" at the very
					// end of the text fails.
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
			if (c == '\0')
				this.OnEndOfFile<bool>(false);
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
			jKey = jStr = string.Empty;
			return this;
		}

		private string readString(char sc)
		{
			char lc = ' ';
			int cpos = pos;
			for (; cpos < jStr.Length; ++cpos) {
				char c = jStr[cpos];
				// A quote preceded by a backslash does not end the string; the backslash stays in
				// the returned text.
				if (c == '\0' || (c == sc && lc != '\\'))
					break;
				lc = c;
			}
			string text = (cpos > pos) ? jStr.Substring(pos, cpos - pos) : string.Empty;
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
