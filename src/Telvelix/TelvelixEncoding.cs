/*
 * Converts values to and from text: fixed-width hex, color hex, percent-encoded URL text, escaped
 * key/value lines and numbers, plus MD5, case and time formatting. The key/value routines are the
 * common core. EncodeKeyValue and EncodeKeyValues join pairs with a pair separator and a line
 * separator, first replacing any line separator inside a pair with a substitute; DecodeKeyValues
 * splits the text and restores the separator. The URL and line helpers only choose those
 * separators. RichText builds Unity rich-text markup by wrapping its string in one more tag per
 * call.
 */
using System;
using System.Globalization;
using System.Text;
using System.Security.Cryptography;

using UnityEngine;

namespace Telvelix {
public static class TelvelixEncoding {
    private const String HEX = "0123456789abcdef";

    /// <summary>
    /// The digit count is the enum's integer value divided by four. Digits are filled from the
    /// right, four bits at a time, from the lowercase HEX table. Example for a bitCount whose value
    /// is 16: 300 gives "012c".
    /// </summary>
    public static String EncodeHex(long value, BitCount bitCount) {
        char[] arr = new char[((int)bitCount) >> 2];
        for (int i = arr.Length - 1; i > 0; i--) {
            arr[i] = HEX[(int)(value & 0xf)];
            value >>= 4;
        }
        arr[0] = HEX[((int)value)];
        return new String(arr);
    }

    // ===============================================

    public static long DecodeHex(String hex, int startIndex, BitCount bitCount) {
        int bitStep = ((int)bitCount) >> 2;
        long result = 0;
        for (int i=0; i < bitStep; i++) {
            int index = startIndex + i;
            if (index >= hex.Length) continue;

            Char c = Char.ToLower(hex[startIndex + i]);
            if (c >= 'a' && c <= 'f') {
                result |= (c - 97) + 10;
            }
            else if (c >= '0' && c <='9') {
                result |= (c - 48);
            }
            else {
                throw new FormatException("Invalidate hex format");
            }

            if (i < bitStep - 1) {
                result <<= 4;
            }
        }
        return result;
    }

    // ===============================================

    public static String EncodeHex(String value, BitCount bitCount = BitCount.B16) {
        String hex = String.Empty;
        for (int i=0; i < value.Length; i++) {
            hex += EncodeHex(value[i], bitCount);
        }
        return hex;
    }

    public static String DecodeHex(String value, BitCount bitCount = BitCount.B16) {
        String s = String.Empty;
        int bitStep = ((int)bitCount) >> 2;
        for (int i=0; i < value.Length; i += bitStep) {
            s += (char)DecodeHex(value, i, bitCount);
        }
        return s;
    }
    /// <summary>
    /// Channels are written in r, g, b, a order at B8 width. Since HEX is lowercase, wordCase sets
    /// the final case, upper by default.
    /// </summary>
    public static String EncodeColorHex(Color32 c, WordCase wordCase = WordCase.Upper) {
        String hex = String.Empty;
        hex += EncodeHex(c.r, BitCount.B8);
        hex += EncodeHex(c.g, BitCount.B8);
        hex += EncodeHex(c.b, BitCount.B8);
        hex += EncodeHex(c.a, BitCount.B8);
        return ChangeWordCase(hex, wordCase);
    }

    /// <summary>
    /// Leading '#' characters are dropped and channels are read at offsets 0, 2, 4 and 6. Because
    /// DecodeHex skips positions past the end, a string without the last pair decodes alpha as 0.
    /// </summary>
    public static Color32 DecodeColorHex(String hex) {
        String h = hex.ToLower();
        while (h.StartsWith("#")) {
            h = h.Substring(1);
        }

        Color32 color;
        color.r = (byte)DecodeHex(h, 0, BitCount.B8);
        color.g = (byte)DecodeHex(h, 2, BitCount.B8);
        color.b = (byte)DecodeHex(h, 4, BitCount.B8);
        color.a = (byte)DecodeHex(h, 6, BitCount.B8);

        return color;
    }

    /// <summary>
    /// A null kv gives an empty string. The key is trimmed and cased, the value neither; with
    /// encodeUrl, both pass through EncodeUrl. Any lineSeparator left inside the pair is then
    /// replaced by fixLineSeparator, so a pair never spans two lines.
    /// </summary>
    public static String EncodeKeyValue<K,V>(KeyValue<K,V> kv, String keyValueSeparator, String lineSeparator, String fixLineSeparator, WordCase keyCase, bool encodeUrl) {
        if (kv == null) return String.Empty;
        String key = kv.Key != null ? kv.Key.ToString().Trim() : String.Empty;
        key = TelvelixEncoding.ChangeWordCase(key, keyCase);
        String line = String.Empty;
        if (encodeUrl) {
            line = TelvelixEncoding.EncodeUrl(key) + keyValueSeparator + TelvelixEncoding.EncodeUrl(kv.StringValue);
        }
        else {
            line = key + keyValueSeparator + kv.StringValue;
        }
        if (!String.IsNullOrEmpty(lineSeparator)) line = line.Replace(lineSeparator, fixLineSeparator);
        return line;
    }

    public static String EncodeKeyValues<K,V>(TelvelixMap<K,V> list, String keyValueSeparator, String lineSeparator, String fixLineSeparator, WordCase keyCase, bool encodeUrl) {
        if (list == null || list.Count == 0) return String.Empty;
        StringBuilder buffer = new StringBuilder();
        buffer.Append(EncodeKeyValue(list.GetKeyValueAt(0), keyValueSeparator, lineSeparator, fixLineSeparator, keyCase, encodeUrl));
        for (int i=1; i < list.Count; i++) {
            buffer.Append(lineSeparator);
            buffer.Append(EncodeKeyValue(list.GetKeyValueAt(i), keyValueSeparator, lineSeparator, fixLineSeparator, keyCase, encodeUrl));
        }
        return buffer.ToString();
    }

    /// <summary>
    /// Parses pairs from start toward end and moves start through ref, so a caller can resume.
    /// Example with "=" and "&amp;": "a=1&amp;b=2" yields a → 1 and b → 2, the last value running
    /// to end, and start finishes at 8.
    /// </summary>
    public static TelvelixMap<String, String> DecodeKeyValues(String s, ref int start, int end, String keyValueSeparator, String lineSeparator, String fixLineSeparator, WordCase keyCase, bool encodeUrl, TelvelixMap<String, String> list = null) {
        if (list == null) list = new TelvelixMap<String, string>(true);
        if (String.IsNullOrEmpty(s)) return list;
        bool fce = !String.IsNullOrEmpty(fixLineSeparator);
        while (start >= 0 && start < end) {
            int index = s.IndexOf(keyValueSeparator, start);
            if (index <= 0) break;
            int index2 = s.IndexOf(lineSeparator, index);
            if (index2 < 0) index2 = end;

            String key = s.Substring(start, index - start).Trim();
            start = index + keyValueSeparator.Length;
            String value = s.Substring(start, index2 - start).Trim();
            start = index2 + lineSeparator.Length;
            // The substitute becomes the separator again before URL decoding, so a separator that
            // was inside a value survives the split.
            if (fce) value = value.Replace(fixLineSeparator, lineSeparator);
            // Pairs whose trimmed key is empty are dropped. In URL mode both parts are
            // percent-decoded and the value is trimmed again.
            if (!String.IsNullOrEmpty(key)) list.Add(new KeyValue<string,string>(encodeUrl ? TelvelixEncoding.DecodeUrl(key) : key, encodeUrl ? TelvelixEncoding.DecodeUrl(value).Trim() : value));
        }
        return list;
    }

    /// <summary>
    /// Letters, digits, '.', '-' and '_' pass through; any other char becomes '%' plus its code in
    /// two uppercase hex digits, or "%u" plus four digits above FF. Example: ' ' becomes "%20",
    /// '\n' becomes "%0A", '€' becomes "%u20AC".
    /// </summary>
    public static String EncodeUrl(String s) {
        String result = String.Empty;
        for (int i=0; i < s.Length; i++) {
            char c = s[i];
            if (Char.IsLetter(c) || Char.IsNumber(c) || c == '.' || c == '-' || c == '_') {
                result += c;
            }
            else {
                result += c > 0xFF ? "%u" + String.Format("{0:X4}", System.Convert.ToInt32(c)) : "%" + String.Format("{0:X2}", System.Convert.ToInt32(c));
            }
        }
        return result;
    }

    /// <summary>
    /// Only the value is percent-encoded; the key is lowercased and used as it is. For a map, pairs
    /// are joined with '&amp;', so Name → "a b" gives "name=a%20b".
    /// </summary>
    public static String EncodeUrl<K, V>(KeyValue<K,V> kv) {
        return kv.Key.ToString().ToLower() + "=" + EncodeUrl(kv.StringValue);
    }

    public static String EncodeUrl<K, V>(TelvelixMap<K, V> list) {
        if (list.IsEmpty) return String.Empty;
        StringBuilder b = new StringBuilder();
        b.Append(EncodeUrl(list.GetKeyValueAt(0)));
        for (int i=1; i < list.Count; i++) {
            b.Append("&");
            b.Append(EncodeUrl(list.GetKeyValueAt(i)));
        }
        return b.ToString();
    }

    /// <summary>
    /// Each "%XY" is read as exactly two hex digits, and each "%uWXYZ" as four, and converted to
    /// one char; a '%' without them stays as it is.
    /// </summary>
    public static String DecodeUrl(String s) {
        String r = String.Empty;
        int index = 0;
        // Example: "a%20b%zz" gives "a b%zz". %20 parses and becomes one char. %zz fails, so its
        // '%' is copied and the scan resumes after it. The rest is copied once no '%' remains.
        while (true) {
            int s_i = index;
            index = s.IndexOf('%', index);
            bool wide = index >= 0 && index + 1 < s.Length && s[index + 1] == 'u';
            int first = index + (wide ? 2 : 1), end = first + (wide ? 4 : 2), code;
            if (index >= 0 && end <= s.Length && Int32.TryParse(s.Substring(first, end - first), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out code)) {
                if (s_i < index) r += s.Substring(s_i, index - s_i);
                r += (char)code;
                index = end;
            }
            else if (index >= 0) {
                r += s.Substring(s_i, index + 1 - s_i);
                ++index;
            }
            else {
                r += s.Substring(s_i);
                break;
            }
        }

        return r;
    }

    /// <summary>
    /// Splits at the first '=' without percent-decoding either side. No '=', or one at position 0,
    /// returns def.
    /// </summary>
    public static KeyValue<String, String> DecodeUrl(String s, KeyValue<String, String> def) {
        int index = s.IndexOf('=');
        return (index > 0) ? new KeyValue<String, String>(s.Substring(0, index), s.Substring(index + 1)) : def;
    }
    /// <summary>
    /// URL form: '=' inside a pair, '&amp;' between pairs, and '%' plus the hex code of '&amp;' as
    /// the substitute restored to '&amp;'. A null or empty s returns list as given, which may be
    /// null.
    /// </summary>
    public static TelvelixMap<String, String> DecodeUrls(String s, TelvelixMap<String, String> list = null) {
        int startIndex = 0;
        if (String.IsNullOrEmpty(s)) return list;
        return DecodeKeyValues(s, ref startIndex, s.Length, "=", "&", "%" + EncodeHex((long)'&', BitCount.B8), WordCase.Lower, true, list);
    }
    public static TelvelixMap<String, String> DecodeUrls(String s, ref int startIndex, TelvelixMap<String, String> list = null) {
        return DecodeKeyValues(s, ref startIndex, s.Length, "=", "&", "%" + EncodeHex((long)'&', BitCount.B8), WordCase.Lower, true, list);
    }
    
    /// <summary>
    /// Turns CR and LF into the two-character sequences backslash-r and backslash-n so the text
    /// fits on one line; DecodeLine reverses this.
    /// </summary>
    public static String EncodeLine(String s) {
        return s.Replace("\r", "\\r").Replace("\n", "\\n");
    }

    /// <summary>
    /// Line form: pairs are separated by CR LF, and a CR LF pair inside one is written escaped. A
    /// lone LF is left as is.
    /// </summary>
    public static String EncodeLine<K, V>(KeyValue<K,V> kv, String keyValueSeparator, WordCase keyCase) {
        return EncodeKeyValue(kv, keyValueSeparator, "\r\n", "\\r\\n", keyCase, false);
    }

    public static String EncodeLine<K, V>(TelvelixMap<K, V> list, String keyValueSeparator, WordCase keyCase) {
        return EncodeKeyValues(list, keyValueSeparator, "\r\n", "\\r\\n", keyCase, false);
    }

    public static String DecodeLine(String s) {
        return s.Replace("\\r", "\r").Replace("\\n", "\n");
    }

    /// <summary>
    /// Escapes are decoded before the split at the first separator. The value is trimmed but the
    /// key is not. No separator, or one at position 0, returns def.
    /// </summary>
    public static KeyValue<String, String> DecodeLine(String s, KeyValue<String,String> def, char separator) {
        s = DecodeLine(s);
        int index = s.IndexOf(separator);
        return (index > 0) ? new KeyValue<String, String>(s.Substring(0,index), s.Substring(index + 1).Trim()) : def;
    }
    public static TelvelixMap<String, String> DecodeLines(String s, TelvelixMap<String, String> list, String keyValueSeparator, String lineSeparator, String fixLineSeparator, WordCase keyCase) {
        int startIndex = 0;
        return DecodeKeyValues(s, ref startIndex, s.Length, keyValueSeparator, lineSeparator, fixLineSeparator, keyCase, false, list);
    }
    
    public static TelvelixMap<String, String> DecodeLines(String s, ref int startIndex, TelvelixMap<String, String> list, String keyValueSeparator, String lineSeparator, String fixLineSeparator, WordCase keyCase) {
        return DecodeKeyValues(s, ref startIndex, s.Length, keyValueSeparator, lineSeparator, fixLineSeparator, keyCase, false, list);        
    }

    /// <summary>
    /// Reads up to count chars from index, stopping at the end of s. Signs count only before the
    /// first digit, and any other char throws with its position in s. Example: ("x-42y", 1, 3)
    /// reads '-', '4', '2' and returns -42.
    /// </summary>
    public static long LongOf(String s, int index, int count) {
        long num = 0;
        bool negate = false;
        bool first = true;
        for (int i=0; i < count && i + index < s.Length; i++) {
            char c = s[i + index];
            if (first) {
                if (c == '-') {
                    negate = true;
                    continue;
                }
                if (c == '+') {
                    negate = false;
                    continue;
                }
            }
            if (c >= '0' && c <= '9') {
                first = false;
                num *= 10;
                num += c - '0';
            }
            else {
                throw new Exception("Unrecognized long at " + (i + index));
            }
        }
        if (negate) num = - num;
        return num;
    }

    /// <summary>
    /// Consumes number characters from startIndex and leaves startIndex after them. A '.', 'e' or
    /// 'E' gives a double; otherwise up to 18 characters without a leading '-' give a long, and all
    /// others go through Decimal.Parse.
    /// </summary>
    public static System.Object NumberOf(String str, ref int startIndex) {
        if (String.IsNullOrEmpty(str) || startIndex >= str.Length) return 0;
        int index = startIndex; 
        bool isReal = false;
        while (startIndex < str.Length) {
            char c = str[startIndex];
            if ((c >= '0' && c <= '9') || c == '.' || c == '-' || c == '+' || c == 'e' || c == 'E') {
                if (c == '.' || c == 'e' || c == 'E') isReal = true;
                ++startIndex;
                continue;
            }
            break;
        }
        if (isReal) {
            String s = str.Substring(index, startIndex - index);
            return Double.Parse(s, System.Globalization.NumberFormatInfo.InvariantInfo);
        }
        else {
            if (startIndex - index < 19 && str[index] != '-') {
                return LongOf(str, index, startIndex - index);
            }
            else {
                String s = str.Substring(index, startIndex - index);
                return Decimal.Parse(s, System.Globalization.NumberFormatInfo.InvariantInfo);
            }
        }
    }

    /// <summary>
    /// Hashes the UTF-8 bytes of str and returns 32 lowercase hex digits, two per byte; bytes below
    /// 16 get a leading zero.
    /// </summary>
    public static String ToMD5(String str) {
        byte[] data;
        using (MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider())
            data = md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(str));
        str = String.Empty;
        foreach (byte b in data) {
            if (b < 16) {
                str += "0" + b.ToString("x");
            }
            else {
                str += b.ToString("x");
            }
        }
        return str;
    }

    /// <summary>
    /// A value already of type T is returned as is. Otherwise Convert.ChangeType is tried, and on
    /// failure the error is logged and def is returned. Example: ConvertTo&lt;int&gt;("x", 5) logs
    /// and gives 5.
    /// </summary>
    public static T ConvertTo<T>(System.Object value, T def = default(T)) where T : IConvertible {
        if (value == null) return def;
        if (value is T) return (T)value;
        try {
            return (T)System.Convert.ChangeType(value, typeof(T));
        } catch (System.Exception e) {
            TelvelixLog.Error(e, false);
        }
        return def;
    }

    /// <summary>
    /// Returns whole seconds since the Unix epoch, truncated toward zero by the cast; time is used
    /// as given, not converted to UTC.
    /// </summary>
    public static long UnixOf(System.DateTime time) {
        TimeSpan span = time.Subtract(new System.DateTime(1970, 1, 1));
        return (long) span.TotalSeconds;
    }
    public static String ChangeWordCase(String s, WordCase wc) {
        if (String.IsNullOrEmpty(s)) return String.Empty;
        switch (wc) {
            case WordCase.Lower :
            return s.ToLower();
            case WordCase.None : 
            return s;
            case WordCase.Upper : 
            return s.ToUpper();
            case WordCase.Wrap :
            return ToWordWrap(s);
        }
        return s;
    }

    /// <summary>
    /// Capitalizes the first char and the first char after each run of spaces. Example: "hello  big
    /// world" becomes "Hello  Big World"; the inner loop moves past both spaces, so 'b' is the char
    /// raised.
    /// </summary>
    public static String ToWordWrap(String s) {
        if (String.IsNullOrEmpty(s)) return String.Empty;
        if (s.Length >= 2) {
            s = Char.ToUpper(s[0]) + s.Substring(1);
        }
        else if (s.Length >= 1) {
            s = s.ToUpper();
        }
        int index = 0;
        StringBuilder buffer = new StringBuilder();
        while (index < s.Length) {
            
            int i = s.IndexOf(' ', index);
            
            for (; i >= 0 && i + 1 < s.Length && s[i + 1] == ' '; i++) {}

            if (i >= 0 && i + 1 < s.Length) {
                buffer.Append(s.Substring(index, i - index + 1));
                buffer.Append(Char.ToUpper(s[i + 1]));
                index = i + 2;
            }
            else {
                break;
            }
        }
        if (index < s.Length) {
            buffer.Append(s.Substring(index));
        }
        return buffer.ToString();
    }

    /// <summary>
    /// Hours show only when nonzero; minutes and seconds always have two digits. With the default
    /// separators, 1 h 5 min 9 s gives "01 : 05 : 09" and 12 s gives "00 : 12". Only the Hours
    /// component is read, so whole days in t do not appear.
    /// </summary>
    public static String ToTimeString(TimeSpan t, String hoursSeparator = " : ", String minSeparator = " : ", String secSeparator = "", String def = "00:00") {
        String s = String.Empty;
        if (t.Hours >= 10) {
            s += t.Hours + hoursSeparator;
        }
        else if (t.Hours > 0) {
            s += "0" + t.Hours + hoursSeparator;
        }

        if (t.Minutes >= 10) {
            s += t.Minutes + minSeparator;
        }
        else if (t.Minutes > 0) {
            s += "0" + t.Minutes + minSeparator;
        }
        else {
            s += "00" + minSeparator;
        }

        if (t.Seconds >= 10) {
            s += t.Seconds + secSeparator;
        }
        else if (t.Seconds > 0) {
            s += "0" + t.Seconds + secSeparator;
        }
        else {
            s += "00" + secSeparator;
        }
        return String.IsNullOrEmpty(s) ? def : s;
    }
}

//==========================================================
// RichText
//==========================================================
public class RichText {
    private String m_Str;

    public RichText() { }

    /// <summary>
    /// Each call wraps the current string in one more tag, so the last call is outermost:
    /// From("x").Bold().Size(12) gives "&lt;size=12&gt;&lt;b&gt;x&lt;/b&gt;&lt;/size&gt;".
    /// </summary>
    public static RichText From(String s) {
        return new RichText() { m_Str = s };
    }

    public RichText Bold() {
        m_Str = "<b>" + m_Str + "</b>";
        return this;
    }

    public RichText Italics() {
        m_Str = "<i>" + m_Str + "</i>";
        return this;
    }

    public RichText Size(int size) {
        m_Str = "<size=" + size + ">" + m_Str + "</size>";
        return this;
    }

    /// <summary>
    /// Whitespace is trimmed and '#' is added when absent, so "ff0000" and "#ff0000" give the same
    /// tag. The Color32 overload passes uppercase RGBA hex.
    /// </summary>
    public RichText Color(String hex) {
        hex = hex.Trim();
        if (!hex.StartsWith("#")) hex = "#" + hex;
        m_Str = "<color=" + hex + ">" + m_Str + "</color>";
        return this;
    }

    public RichText Color(Color32 color) {
        return this.Color(TelvelixEncoding.EncodeColorHex(color));
    }

    public static implicit operator String(RichText r) {
        return r.m_Str;
    }
}
}
