/*
 * Defines a fixed set of language entries, each pairing a Unity SystemLanguage with a lowercase
 * language code and a display name, and looks them up by code or by SystemLanguage. Both From
 * methods scan the class's public static fields by reflection, so any entry added as a public
 * static readonly Local field can be found with no other registration. Equality and hashing use
 * only the language code, ignoring case, so entries that share a code count as equal. The
 * per-locale settings are public mutable fields on these shared instances, so a change to one is
 * seen by every caller holding that entry.
 */
using System;
using System.Reflection;
using UnityEngine;

namespace Telvelix
{
	/// <summary>
	/// The private constructor makes the static fields below the only instances, and the reflection
	/// lookups rely on that.
	/// </summary>
	public sealed class Local
	{
		public static readonly Local Afrikaans = new Local(SystemLanguage.Afrikaans, "af", "Afrikaans");
		public static readonly Local Arabic = new Local(SystemLanguage.Arabic, "ar", "Arabic");
		public static readonly Local Basque = new Local(SystemLanguage.Basque, "eu", "Basque");
		public static readonly Local Belarusian = new Local(SystemLanguage.Belarusian, "be", "Belarusian");
		public static readonly Local Bulgarian = new Local(SystemLanguage.Bulgarian, "bg", "Bulgarian");
		public static readonly Local Catalan = new Local(SystemLanguage.Catalan, "ca", "Catalan");
		public static readonly Local Chinese = new Local(SystemLanguage.Chinese, "zh", "Chinese");
		public static readonly Local Czech = new Local(SystemLanguage.Czech, "cs", "Czech");
		public static readonly Local Danish = new Local(SystemLanguage.Danish, "da", "Danish");
		public static readonly Local Dutch = new Local(SystemLanguage.Dutch, "nl", "Dutch");
		public static readonly Local English = new Local(SystemLanguage.English, "en", "English");
		public static readonly Local Estonian = new Local(SystemLanguage.Estonian, "et", "Estonian");
		public static readonly Local Faroese = new Local(SystemLanguage.Faroese, "fo", "Faroese");
		public static readonly Local Finnish = new Local(SystemLanguage.Finnish, "fi", "Finnish");
		public static readonly Local French = new Local(SystemLanguage.French, "fr", "French");
		public static readonly Local German = new Local(SystemLanguage.German, "de", "German");
		public static readonly Local Greek = new Local(SystemLanguage.Greek, "el", "Greek");
		public static readonly Local Hebrew = new Local(SystemLanguage.Hebrew, "he", "Hebrew");
		public static readonly Local Hungarian = new Local(SystemLanguage.Hungarian, "hu", "Hungarian");
		public static readonly Local Icelandic = new Local(SystemLanguage.Icelandic, "is", "Icelandic");
		public static readonly Local Indonesian = new Local(SystemLanguage.Indonesian, "id", "Indonesian");
		public static readonly Local Italian = new Local(SystemLanguage.Italian, "it", "Italian");
		public static readonly Local Japanese = new Local(SystemLanguage.Japanese, "ja", "Japanese");
		public static readonly Local Korean = new Local(SystemLanguage.Korean, "ko", "Korean");
		public static readonly Local Latvian = new Local(SystemLanguage.Latvian, "lv", "Latvian");
		public static readonly Local Lithuanian = new Local(SystemLanguage.Lithuanian, "lt", "Lithuanian");
		public static readonly Local Norwegian = new Local(SystemLanguage.Norwegian, "no", "Norwegian");
		public static readonly Local Polish = new Local(SystemLanguage.Polish, "pl", "Polish");
		public static readonly Local Portuguese = new Local(SystemLanguage.Portuguese, "pt", "Portuguese");
		public static readonly Local Romanian = new Local(SystemLanguage.Romanian, "ro", "Romanian");
		public static readonly Local Russian = new Local(SystemLanguage.Russian, "ru", "Russian");
		public static readonly Local SerboCroatian = new Local(SystemLanguage.SerboCroatian, "sr", "Serbo-Croatian");
		public static readonly Local Slovak = new Local(SystemLanguage.Slovak, "sk", "Slovak");
		public static readonly Local Slovenian = new Local(SystemLanguage.Slovenian, "sl", "Slovenian");
		public static readonly Local Spanish = new Local(SystemLanguage.Spanish, "es", "Spanish");
		public static readonly Local Swedish = new Local(SystemLanguage.Swedish, "sv", "Swedish");
		public static readonly Local Thai = new Local(SystemLanguage.Thai, "th", "Thai");
		public static readonly Local Turkish = new Local(SystemLanguage.Turkish, "tr", "Turkish");
		public static readonly Local Ukrainian = new Local(SystemLanguage.Ukrainian, "uk", "Ukrainian");
		public static readonly Local Vietnamese = new Local(SystemLanguage.Vietnamese, "vi", "Vietnamese");
		/// <summary>
		/// Chinese, ChineseSimplified and ChineseTraditional all share code "zh" and differ only in
		/// CountryCode, so FullCode gives "zh", "zh_CN" and "zh_TW", while Equals treats all three
		/// as equal.
		/// </summary>
		public static readonly Local ChineseSimplified = new Local(SystemLanguage.ChineseSimplified, "zh", "Chinese Simplified") { CountryCode = "CN" };
		public static readonly Local ChineseTraditional = new Local(SystemLanguage.ChineseTraditional, "zh", "Chinese Traditional") { CountryCode = "TW" };
		/// <summary>
		/// The empty code makes ToString show just "(Unknown)" and makes FullCode return an empty
		/// string.
		/// </summary>
		public static readonly Local Unknown = new Local(SystemLanguage.Unknown, string.Empty, "(Unknown)");

		public readonly string LanguageCode;
		public readonly string LanguageName;

		/// <summary>
		/// Only the two Chinese variants set CountryCode here; every other entry leaves it, and the
		/// country, time zone and format fields, at their defaults.
		/// </summary>
		public string CountryCode;
		public string CountryName;

		public int TimeZone;

		public string CurrencyFormat ;
		public DayOfWeeks FirtDayOfWeek = DayOfWeeks.Monday;
		public string ShortDateFormat = "dd-MM-yyy";
		public string LongDateFormat = "dddd, MMMM d, yyyy";
		public string ShortTimeFormat = "h:mm";
		public string LongTimeFormat = "hh:mm:ss";

		public SystemLanguage SystemLanguage = SystemLanguage.Unknown;

		private Local(SystemLanguage sl, string langCode, string langName)
		{
			this.SystemLanguage = sl;
			this.LanguageCode = langCode;
			this.LanguageName = langName;
		}

		public string FullCode
		{
			// Example: LanguageCode "zh" with CountryCode "TW" gives "zh_TW"; a null or empty
			// CountryCode gives the bare code.
			get { return string.IsNullOrEmpty(CountryCode) ? LanguageCode : LanguageCode + "_" + this.CountryCode; }
		}

		public static Local From(string langCode, Local def)
		{
			// A null or empty code returns def, not Unknown, even though Unknown's own code is
			// empty.
			if (string.IsNullOrEmpty(langCode)) return def;
			// The input and each entry's code are both lowercased, so the match ignores case and
			// "EN" finds English.
			langCode = langCode.ToLower();
			var fields = typeof (Local).GetFields(BindingFlags.Static | BindingFlags.Public);

			foreach (var field in fields)
			{
				if (field.DeclaringType.Equals(typeof (Local)))
				{
					try
					{
						// Several entries share "zh", so the first match in the order GetFields
						// yields wins; any exception while reading or comparing a field skips that
						// field.
						var local = ((Local) field.GetValue(null));
						if (local.LanguageCode.ToLower().Equals(langCode))
							return local;
					}
					catch (Exception)
					{
					}
				}
			}
			return def;
		}

		public static Local From(SystemLanguage lang)
		{
			var fields = typeof (Local).GetFields(BindingFlags.Static | BindingFlags.Public);

			foreach (var field in fields)
			{
				if (field.DeclaringType.Equals(typeof (Local)))
				{
					try
					{
						var local = ((Local) field.GetValue(null));
						if (local.SystemLanguage == lang)
							return local;
					}
					catch (Exception)
					{
					}
				}
			}
			// A SystemLanguage with no entry here falls back to Unknown, and
			// SystemLanguage.Unknown itself matches the Unknown entry.
			return Unknown;
		}

		public override bool Equals(object obj)
		{
			// Compares only LanguageCode, ignoring case, so CountryCode and the other settings
			// play no part; a null or non-Local obj gives false.
			return (obj is Local) && (obj as Local).LanguageCode.Equals(this.LanguageCode, StringComparison.OrdinalIgnoreCase);
		}

		public override int GetHashCode()
		{
			// Uses the same case-insensitive comparison as Equals, so entries that compare equal,
			// such as codes "zh" and "ZH", hash alike.
			return StringComparer.OrdinalIgnoreCase.GetHashCode(this.LanguageCode);
		}

		public override string ToString()
		{
			if (string.IsNullOrEmpty(this.LanguageCode))
				return this.LanguageName;

			// Example: English shows as "English (en)".
			return string.Format("{0} ({1})", this.LanguageName, this.LanguageCode);
		}
	}
}
