/*
 * Holds one player's combat record: combo, knockouts, deaths and play time. It formats the record
 * for UI text and round-trips it through a JSONObject stored in TelvelixPrefs under PrefsName. The
 * named constructor loads the record at once, and Flush writes it back; Character calls a prefs
 * Save after Flush. Max merges two records field by field.
 */
using Telvelix;
using System;
using UnityEngine.UI;
using Telvelix.Extension;

public class Achievement
{
    public int Combo;
    public int Knockout;
    public int Death;
    public float GameTime;

    /// <summary>
    /// Prefs key. When it is null or empty, Load and Flush do nothing, so the record lives only in
    /// memory.
    /// </summary>
    public string PrefsName;

    public Achievement()
    {

    }
    public Achievement(string prefsName)
    {
        PrefsName = prefsName;
        Load();
    }

    public string GameTimeString
    {
        get
        {
            TimeSpan timeSpan = TimeSpan.FromSeconds(GameTime);
            return TelvelixEncoding.ToTimeString(timeSpan,"h ","' "," s","00' 00 s");
        }
    }
    public string Kill_Death
    {
        get
        {
            // Zero or negative deaths count as 1 in the denominator, and the float denominator
            // keeps the division fractional. Example: 3 knockouts and 1 death give 3/(3+1)*100 =
            // 75, shown as "3/1 (75%)". 3 knockouts and 0 deaths also give 75%.
            float deathTotal = Death <= 0 ? 1 : Death;
            double w = Math.Round(Knockout / (Knockout + deathTotal) * 100, 2);
            return Knockout + "/" + Death + " (" + w + "%)";
        }
    }
    public void Reset()
    {
        Combo = 0;
        Knockout = 0;
        Death = 0;
        GameTime = 0;
    }
    public void Load()
    {
        if (string.IsNullOrEmpty(PrefsName))
        {
            return;
        }

        JSONObject jo = TelvelixPrefs.Default.GetJSONObject(PrefsName);
        FromJSONObject(jo);
    }

    /// <summary>
    /// Missing keys read as 0. A null object leaves the current values untouched. The keys match
    /// those written by ToJSONObject.
    /// </summary>
    public virtual void FromJSONObject(JSONObject jo)
    {
        if (jo == null)
        {
            return;
        }
        Combo = jo.GetInt("combo", 0);
        Knockout = jo.GetInt("knockout", 0);
        Death = jo.GetInt("death", 0);
        GameTime = jo.GetFloat("gameTime", 0);
    }
    public virtual JSONObject ToJSONObject(JSONObject jo=null)
    {
        if (jo == null)
        {
            jo = new JSONObject();
        }
        jo.Put("combo", Combo);
        jo.Put("knockout", Knockout);
        jo.Put("death", Death);
        jo.Put("gameTime", GameTime);
        return jo;
    }
    public void Flush()
    {
        if (string.IsNullOrEmpty(PrefsName))
        {
            return;
        }

        TelvelixPrefs.Default.SetJSONObject(PrefsName, ToJSONObject());
    }
    public void Show(Text combo,Text knockout,Text death, Text GameTime)
    {
        combo.SetText(Combo.ToString());
        knockout.SetText(Knockout.ToString());
        death.SetText(Kill_Death);
        GameTime.SetText(GameTimeString);
    }

    /// <summary>
    /// Null inputs become zeroed records. Each field takes its own maximum, so the result can mix
    /// values from both records. The result has no PrefsName, so Flush on it does nothing.
    /// </summary>
    public static Achievement Max(Achievement a1,Achievement a2)
    {
        if (a1 == null)
        {
            a1 = new Achievement();
        }
        if(a2==null)
        {
            a2 = new Achievement();
        }

        Achievement a = new Achievement
        {
            Combo = Math.Max(a1.Combo, a2.Combo),
            Knockout=Math.Max(a1.Knockout, a2.Knockout),
            Death= Math.Max(a1.Death, a2.Death),
            GameTime = Math.Max(a1.GameTime, a2.GameTime)
        };
        return a;
    }
}
