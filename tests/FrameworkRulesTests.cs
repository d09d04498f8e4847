/*
 * Pins down the Telvelix framework behaviour the game builds on, one area per test, using only
 * public calls. The areas are the JSON reader and writer (piecewise input, round trips,
 * culture-independent numbers), URL encoding, locale codes, prefs files, the clamping Range, the
 * ordered TelvelixMap and DelegateCollection, angle math, and the text formatters behind shop
 * cards and achievement times. Tests that change process-wide state (the current culture,
 * Application.persistentDataPath) restore or remove it in finally blocks, so later tests start
 * from the usual setup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Telvelix;
using Telvelix.Data;
using Xunit;
using Range = Telvelix.Range;

/// <summary>
/// Rules of the Telvelix framework that the game's saves, shop cards and stats rely on.
/// </summary>
public class FrameworkRulesTests
{
    [Fact]
    public void ReaderAcceptsSingleQuotedKeysNestedObjectsAndNumbers()
    {
        // Update feeds text to the reader and final<JSONObject> returns the finished top-level
        // value; keys may be single- or double-quoted.
        var jo = new JSONReader()
            .Update("{ 'hp': 120, \"pos\": { 'x': -2.5, 'y': 1e2 }, 'tags': ['a', 3], 'on': true }")
            .final<JSONObject>();

        Assert.Equal(120, jo.GetInt("hp"));
        Assert.Equal(-2.5f, jo.GetJSONObject("pos").GetFloat("x"));
        // The exponent form 1e2 must read as 100.
        Assert.Equal(100f, jo.GetJSONObject("pos").GetFloat("y"));
        Assert.Equal("a", jo.GetJSONArray("tags").GetString(0));
        Assert.Equal(3, jo.GetJSONArray("tags").GetInt(1));
        Assert.True(jo.GetBool("on"));

        // Empty objects and arrays close where they end; a trailing comma adds no item.
        jo = new JSONObject("{ 'pos': {}, 'tags': [], 'ids': [1,], 'path': 'C:\\\\', 'hp': 7 }");
        Assert.Equal(0, jo.GetJSONObject("pos").Count);
        Assert.Equal(0, jo.GetJSONArray("tags").Count);
        // [1,] yields exactly one element, not a second empty or null one.
        Assert.Equal(1, jo.GetJSONArray("ids").Count);
        Assert.Equal("C:\\", jo.GetString("path"));
        Assert.Equal(7, jo.GetInt("hp"));

        // A document may arrive in pieces, cut anywhere.
        jo = new JSONReader().Update("{'name':'he").Update("ro'").Update(", 'hp':1").Update("2,'on':tr").Update("ue}").final<JSONObject>();
        Assert.Equal("hero", jo.GetString("name"));
        Assert.Equal(12, jo.GetInt("hp"));
        Assert.True(jo.GetBool("on"));

        // reset after an error starts clean.
        var reader = new JSONReader();
        // '?' is not a valid value, so Update throws partway through a nested object.
        Assert.ThrowsAny<Exception>(() => reader.Update("{'a':{'b':?}}"));
        // The same reader must parse a fresh document after reset, with none of the failed
        // object's state left over.
        Assert.Equal(1, reader.reset().Update("{'c':1}").final<JSONObject>().GetInt("c"));
    }

    /// <summary>
    /// Public fields give FromJSON something to fill; best nests a game type inside the saved
    /// object.
    /// </summary>
    public class Saved
    {
        public Achievement best;
        public int level;
    }

    /// <summary>
    /// A plain IEnumerator with two items, used to check that ToJSON also accepts a bare
    /// enumerator.
    /// </summary>
    static IEnumerator Counted()
    {
        yield return 1;
        yield return 2;
    }

    [Fact]
    public void WrittenJsonReadsBackThroughReader()
    {
        var stats = new JSONObject().Put("level", 3).Put("speed", 2.5f);
        // Items mixes a number, a string and an int array, so the round trip also covers an array
        // nested in an array. Ids and list check that arrays and List<int> values given to Put are
        // written as JSON arrays.
        var written = new JSONObject().Put("name", "hero").Put("stats", stats)
            .Put("items", new JSONArray().Put(7).Put("sword").Put(new[] { 8, 9 })).Put("alive", false)
            .Put("note", "it's C:\\dir\\").Put("ids", new[] { 4, 5 }).Put("list", new List<int> { 6 });

        string text = written.ToString();
        // The writer quotes keys and strings with single quotes and no spaces.
        Assert.Contains("'name':'hero'", text);
        var read = new JSONReader().Update(text).final<JSONObject>();

        Assert.Equal("hero", read.GetString("name"));
        Assert.Equal(3, read.GetJSONObject("stats").GetInt("level"));
        Assert.Equal(2.5f, read.GetJSONObject("stats").GetFloat("speed"));
        Assert.Equal(7, read.GetJSONArray("items").GetInt(0));
        Assert.Equal("sword", read.GetJSONArray("items").GetString(1));
        // Passing true as the default proves the stored false is returned, not the fallback.
        Assert.False(read.GetBool("alive", true));
        Assert.Equal(9, read.GetJSONArray("items").GetJSONArray(2).GetInt(1));
        // A single quote and backslashes inside a single-quoted string must be escaped on write
        // and unescaped on read.
        Assert.Equal("it's C:\\dir\\", read.GetString("note"));
        Assert.Equal(5, read.GetJSONArray("ids").GetInt(1));
        Assert.Equal(6, read.GetJSONArray("list").GetInt(0));

        // An array, a List and an IEnumerator each become a two-element JSONArray.
        Assert.Equal(2, JSON.ToJSON<JSONArray>(new[] { 1, 2 }).Count);
        Assert.Equal(2, JSON.ToJSON<JSONArray>(new List<int> { 1, 2 }).Count);
        Assert.Equal(2, JSON.ToJSON<JSONArray>(Counted()).Count);

        // FromJSON rebuilds nested game objects from saved text, and names only the game's own types.
        text = JSON.ToJSON<JSONObject>(new Saved { best = new Achievement { Combo = 4, GameTime = 2.5f }, level = 3 }).ToString();
        var saved = (Saved)JSON.FromJSON(new JSONObject(text), new Saved());
        Assert.Equal(3, saved.level);
        Assert.Equal(4, saved.best.Combo);
        Assert.Equal(2.5f, saved.best.GameTime);
        // A class-type naming a type outside the game must make FromJSON throw rather than build
        // that object.
        Assert.ThrowsAny<Exception>(() => JSON.FromJSON(new JSONObject().Put("class-type", "System.Text.StringBuilder")));
    }

    [Fact]
    public void NumbersKeepADecimalPointUnderADecimalCommaCulture()
    {
        var culture = CultureInfo.CurrentCulture;
        // Under fr-FR the culture's decimal separator is a comma, so any number formatted with the
        // current culture would break the output.
        CultureInfo.CurrentCulture = new CultureInfo("fr-FR");
        try
        {
            string text = new JSONObject().Put("speed", 2.5f).Put("rates", new JSONArray().Put(0.25).Put(1)).ToString();
            var read = new JSONObject(text);
            Assert.Equal(2.5f, read.GetFloat("speed"));
            Assert.Equal(0.25, read.GetJSONArray("rates").GetDouble(0));
            Assert.Equal(1, read.GetJSONArray("rates").GetInt(1));

            var column = new TelvelixFloatColumn("Speed") { Value = 2.5f };
            // SQL text must also keep the decimal point under this culture.
            Assert.Equal("speed = 2.5", column.ToSql(" = "));
        }
        finally
        {
            // CurrentCulture belongs to the running thread and is not reset between tests, so it
            // is put back here.
            CultureInfo.CurrentCulture = culture;
        }
    }

    [Fact]
    public void UrlEncodingReadsBackEveryCharacter()
    {
        string text = "line\n€ & 100%";
        Assert.Equal(text, TelvelixEncoding.DecodeUrl(TelvelixEncoding.EncodeUrl(text)));
        // A % followed by a space is kept as it is, while %21 is decoded.
        Assert.Equal("50% off!", TelvelixEncoding.DecodeUrl("50% off%21"));
        // A % followed by one hex digit at the end of the text is an incomplete escape and is left
        // unchanged.
        Assert.Equal("a%4", TelvelixEncoding.DecodeUrl("a%4"));
    }

    [Fact]
    public void ChineseLocalsHaveTheirOwnCodes()
    {
        Assert.Equal("zh_CN", Local.ChineseSimplified.FullCode);
        Assert.NotEqual(Local.Afrikaans, Local.ChineseSimplified);
    }

    [Fact]
    public void PrefsSaveWritesJsonUnderPersistentDataPath()
    {
        // A fresh folder per run, so files left by earlier runs cannot satisfy the reads below.
        string dir = Path.Combine(Path.GetTempPath(), "telvelix-prefs-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        UnityEngine.Application.persistentDataPath = dir;
        try
        {
            // A unique file name per run, so each run gets a file and prefs of its own.
            string fileName = Guid.NewGuid().ToString("N") + ".pref";
            var prefs = TelvelixPrefs.GetPrefs(fileName);
            prefs.SetString("player", "hero");
            prefs.SetInt("coins", 250);
            prefs.SetFloat("volume", 0.75f);
            prefs.SetBool("sound", true);
            prefs.Save();

            // The file is read with the framework's own reader, so Save must write parseable JSON
            // holding every type set above.
            var saved = new JSONReader().Update(File.ReadAllText(Path.Combine(dir, fileName))).final<JSONObject>();
            Assert.Equal("hero", saved.GetString("player"));
            Assert.Equal(250, saved.GetInt("coins"));
            Assert.Equal(0.75f, saved.GetFloat("volume"));
            Assert.True(saved.GetBool("sound"));
        }
        finally
        {
            // Removes the folder and the pref file written into it.
            Directory.Delete(dir, true);
        }
    }

    [Fact]
    public void RangeClampsToMinMaxAndAccumulatesOut()
    {
        int changes = 0;
        var hp = new Range("hp", defaultValue: 50, min: 0, max: 100, onChanged: (r, o, n) => changes++);

        hp.Value = 130;                 // over the max: Out += value - Max (the exp carried to the next level)
        Assert.Equal(100f, hp.Value);
        Assert.Equal(30f, hp.Out);
        hp.Value = -20;                 // under the min: Out += Min - value
        Assert.Equal(0f, hp.Value);
        Assert.Equal(50f, hp.Out);
        hp.Value = 40;                  // in range: Out is kept
        Assert.Equal(40f, hp.Value);
        Assert.Equal(50f, hp.Out);
        hp.Value = 40;                  // OnChanged runs for each new value only
        Assert.Equal(3, changes);

        var gained = hp + 80;           // operators clamp a clone and leave the operand alone
        // 40 + 80 = 120 is clamped to 100, adding the 20 excess to the clone's Out of 50, which
        // gives 70.
        Assert.Equal(100f, gained.Value);
        Assert.Equal(70f, gained.Out);
        Assert.Equal(40f, hp.Value);

        // Reset restores the default value of 50 and clears the accumulated Out.
        hp.Reset();
        Assert.Equal(50f, hp.Value);
        Assert.Equal(0f, hp.Out);
    }

    [Fact]
    public void MapKeepsEntriesInKeyOrderThroughAddLookupAndRemove()
    {
        var map = new TelvelixMap<string, int>();
        map.Add("delta", 4).Add("alpha", 1).Add("echo", 5).Add("charlie", 3).Add("bravo", 2);
        // The keys come out sorted whatever order they were added in.
        Assert.Equal(new[] { "alpha", "bravo", "charlie", "delta", "echo" }, map.Keys);
        Assert.Equal(new[] { 1, 2, 3, 4, 5 }, map.Values);

        map.Add("Charlie", 30);         // an equal key (ignoring case) replaces the value
        Assert.Equal(5, map.Count);
        Assert.Equal(30, map.GetValue("charlie"));
        Assert.Equal(-1, map.GetValue("zulu", -1));

        Assert.Equal(2, map.Remove("bravo"));
        Assert.Equal(-1, map.Remove("bravo", -1));
        Assert.Equal(new[] { "alpha", "charlie", "delta", "echo" }, map.Keys);
        Assert.Equal(new[] { 1, 30, 4, 5 }, map.Values);

        var ids = new TelvelixMap<int, string>();   // numbers in number order; a key between the 2nd and 3rd of four
        // 9 comes before 10, so int keys are compared as numbers, not as text. Key 5 must be
        // inserted between 2 and 9.
        ids.Add(1, "a").Add(2, "b").Add(9, "d").Add(10, "e").Add(5, "c");
        Assert.Equal(new[] { 1, 2, 5, 9, 10 }, ids.Keys);
        // A value stored under the default key must still be found and removed, leaving the other
        // keys unchanged.
        ids.Add(0, "z").Remove(0);      // key 0 (the default int) leaves with its value
        Assert.Equal(new[] { 1, 2, 5, 9, 10 }, ids.Keys);
        Assert.Equal("c", ids.GetValue(5));

        int calls = 0;                  // a removed delegate is no longer invoked
        Action first = () => calls += 1, second = () => calls += 10;
        var delegates = new DelegateCollection();
        delegates.Add(first);
        delegates.Add(second);
        delegates.Remove(first);
        delegates.Invoke();
        // Only second ran: 10 rather than 11.
        Assert.Equal(10, calls);
    }

    [Fact]
    public void AngleRadOnTheYAxisIsAQuarterTurn()
    {
        // The assertion compares to 5 decimal places. The same result for (0, 3) and (0, -3) with
        // opposite signs shows the sign follows the second argument.
        Assert.Equal(Math.PI / 2, TelvelixMath.AngleRad(0, 3), 5);
        Assert.Equal(-Math.PI / 2, TelvelixMath.AngleRad(0, -3), 5);
    }

    [Fact]
    public void WordWrapCapitalisesEachWordForCardLabels()
    {
        // ShopCard shows the BuyType name through ToWordWrap; enum names come out unchanged.
        foreach (string name in Enum.GetNames(typeof(BuyType)))
            Assert.Equal(name, TelvelixEncoding.ToWordWrap(name));

        Assert.Equal("Big Hand", TelvelixEncoding.ToWordWrap("big hand"));
        // Runs of spaces and trailing spaces are kept; only the first letter of each word is
        // raised.
        Assert.Equal("Ab  Cd ", TelvelixEncoding.ToWordWrap("ab  cd "));
        Assert.Equal("K", TelvelixEncoding.ToWordWrap("k"));
        // Null input gives an empty string rather than throwing.
        Assert.Equal(string.Empty, TelvelixEncoding.ToWordWrap(null));
    }

    [Theory]
    [InlineData(0f, "00' 00 s")]
    [InlineData(59.9f, "00' 59 s")]
    [InlineData(65f, "01' 05 s")]
    [InlineData(3723f, "01h 02' 03 s")]
    [InlineData(36610f, "10h 10' 10 s")]
    [InlineData(90061f, "01h 01' 01 s")]   // whole days are dropped
    public void AchievementGameTimeUsesTimeString(float seconds, string expected)
    {
        // Seconds are truncated (59.9 shows 59), and hours appear only when non-zero. 3723 s = 1 h
        // 2 min 3 s. 90061 s is one day plus 3661 s, which shows as 01h 01' 01 s.
        Assert.Equal(expected, new Achievement { GameTime = seconds }.GameTimeString);
    }

    [Fact]
    public void TimeStringDefaultsShowHoursOnlyWhenNonZero()
    {
        // The default form joins parts with " : ", two digits each, and drops the hours part when
        // it is zero.
        Assert.Equal("01 : 05 : 03", TelvelixEncoding.ToTimeString(new TimeSpan(1, 5, 3)));
        Assert.Equal("05 : 03", TelvelixEncoding.ToTimeString(new TimeSpan(0, 5, 3)));
    }
}
