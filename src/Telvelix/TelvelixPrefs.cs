/*
 * Keeps named preference files under Application.persistentDataPath, each backed by one
 * JSONObject. GetPrefs caches one instance per file name in a shared map, so every request for a
 * name returns the same object with its unsaved edits; Default is the instance for default.pref.
 * Each getter and setter calls init first, which reads the file on first use. Setters only change
 * memory and set hasChanged; nothing is written until Save or SaveAll.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Telvelix {
//==========================================================
// TelvelixPrefs
//==========================================================
public class TelvelixPrefs {
    //----------------------------------
    // Static
    //----------------------------------

    private static TelvelixMap<String, TelvelixPrefs> m_All = new TelvelixMap<string,TelvelixPrefs>(true);
    private static TelvelixPrefs m_Default;

    /// <summary>
    /// Private, so instances come only from GetPrefs and each one is registered in the shared map.
    /// </summary>
    private TelvelixPrefs(String name) {
        FileName		= name;
        hasChanged	= false;
    }

    public static TelvelixPrefs Default {
        get {
            if (m_Default == null) {
                m_Default = GetPrefs("default.pref");
            }
            return m_Default;
        }
    }

    public static TelvelixMap<String, TelvelixPrefs> All {
        get { return m_All; }
    }

    /// <summary>
    /// An unknown name gets a new instance that is registered before returning, so later calls
    /// reuse it.
    /// </summary>
    public static TelvelixPrefs GetPrefs(String fileName) {
        TelvelixPrefs result = All.GetValue(fileName);
        if (result == null) {
            result = new TelvelixPrefs(fileName);
            All.Add(fileName, result);
        }
        return result;
    }

    public static void SaveAll() {
        for (int i=0; i < m_All.Count; i++) {
            m_All.GetValueAt(i).Save();
        }
    }

    /// <summary>
    /// Marks every instance changed; the files are overwritten only by a later SaveAll or Save.
    /// </summary>
    public static void ClearAll() {
        for (int i=0; i < m_All.Count; i++) {
            m_All.GetValueAt(i).Clear();
        }
    }

    //----------------------------------
    // Member
    //----------------------------------

    private JSONObject jo;

    public String FileName { get; private set; }
    public String FilePath { get { return Application.persistentDataPath + "/" + FileName; } }

    public bool hasChanged { get; private set; }

    /// <summary>
    /// Runs once per instance. A missing file gives a JSONObject built from an empty string, and
    /// later changes to the file on disk are not reread.
    /// </summary>
    private void init() {
        if (jo == null) {
            String s = File.Exists(FilePath) ? File.ReadAllText(FilePath) : String.Empty;
            jo = new JSONObject(s);
        }
    }

    /// <summary>
    /// Writes the whole object only when something changed, replacing the file, then clears the
    /// flag.
    /// </summary>
    public void Save() {
        init();
        if (hasChanged) {
            File.WriteAllText(FilePath, jo.ToString());
        }
        hasChanged = false;
    }

    public void Clear() {
        init();
        jo.Clear();
        hasChanged = true;
    }

    /// <summary>
    /// Marks the instance changed even when name was absent.
    /// </summary>
    public object Remove(String name) {
        init();
        hasChanged = true;
        return jo.Remove(name);
    }

    public String GetString(String name, String def = "") {
        init();
        return jo.GetString(name, def);
    }

    public void SetString(String name, String value) {
        init();
        jo.Put(name, value);
        hasChanged = true;
    }

    public int GetInt(String name, int def = 0) {
        init();
        return jo.GetInt(name, def);
    }
    public void SetInt(String name, int value) {
        init();
        jo.Put(name, value);
        hasChanged = true;
    }

    public float GetFloat(String name, float def = 0) {
        init();
        return jo.GetFloat(name, def);
    }

    public void SetFloat(String name, float value) {
        init();
        jo.Put(name, value);
        hasChanged = true;
    }

    public bool GetBool(String name, bool def = false) {
        init();
        return jo.GetBool(name, def);
    }

    public void SetBool(String name, bool value) {
        init();
        jo.Put(name, value);
        hasChanged = true;
    }

    /// <summary>
    /// The default is a new empty JSONObject on each call.
    /// </summary>
    public JSONObject GetJSONObject(String name) {
        return GetJSONObject(name, new JSONObject());
    }
    public JSONObject GetJSONObject(String name, JSONObject def) {
        init();
        return jo.GetJSONObject(name, def);
    }

    public void SetJSONObject(String name, JSONObject value) {
        init();
        jo.Put(name, value);
        hasChanged = true;
    }

    public JSONArray GetJSONArray(String name) {
        return GetJSONArray(name, new JSONArray());
    }

    public JSONArray GetJSONArray(String name, JSONArray def) {
        init();
        return jo.GetJSONArray(name, def);
    }

    public void SetJSONArray(String name, JSONArray value) {
        init();
        jo.Put(name, value);
        hasChanged = true;
    }
}
}
