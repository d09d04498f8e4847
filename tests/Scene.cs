using System;

using System.IO;
using System.Reflection;
using Telvelix;
using Telvelix.Dialog;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Test helper: starts the game as the player does (a fresh process each time: the engine and the
/// game's static state are reset), and runs its frames.
/// </summary>
public static class Scene
{
    public const float Frame = 1f / 30f;

    /// <summary> The folder the game's prefs go to; kept across Restart. </summary>
    public static string DataPath { get; private set; }

    /// <summary> A new game with a new, empty data folder. </summary>
    public static Game Start(int bots = 0, string server = "http://127.0.0.1:9")
    {
        DataPath = Path.Combine(Path.GetTempPath(), "arena-game-tests", Guid.NewGuid().ToString("N"));
        return Restart(bots, server);
    }

    /// <summary> The game started again on the same data folder, as after quitting. </summary>
    public static Game Restart(int bots = 0, string server = "http://127.0.0.1:9")
    {
        Host.Reset();
        Directory.CreateDirectory(DataPath);
        Application.persistentDataPath = DataPath;
        SetStatic(typeof(TelvelixPrefs), "m_Default", null);
        TelvelixPrefs.All.Clear();
        foreach (string ads in new[] { "m_Banner", "m_FullScreen", "m_Video" })
        {
            FieldInfo f = typeof(TelvelixAds).GetField(ads, BindingFlags.Static | BindingFlags.NonPublic);
            ConstructorInfo ctor = f.GetValue(null).GetType().GetConstructors()[0];
            f.SetValue(null, ctor.Invoke(Array.ConvertAll(ctor.GetParameters(), p => p.DefaultValue)));
        }
        ((System.Collections.Generic.Queue<Action>)typeof(TelvelixApp).GetField("m_ExecuteCoroutineOnMainThread", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).Clear();
        SetStatic(typeof(AICharacter), "purseMainCount", 0);
        TelvelixGame.Characters.Clear();
        Game.topListCharacter.Clear();
        TelvelixDialog.All.Clear();
        Game game = SceneBuilder.Build(server, bots);
        Run(Frame);
        return game;
    }

    static void SetStatic(Type type, string name, object value)
    {
        type.GetField(name, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, value);
    }

    /// <summary> Runs frames for the given game seconds. </summary>
    public static void Run(float seconds)
    {
        for (float t = 0; t < seconds - 0.0001f; t += Frame) Host.Step(Frame);
    }

    /// <summary> Runs frames, waiting real time too, until the condition holds (for HTTP). </summary>
    public static bool RunUntil(Func<bool> condition, float realSeconds = 10)
    {
        DateTime end = DateTime.Now.AddSeconds(realSeconds);
        while (!condition())
        {
            if (DateTime.Now > end) return false;
            Host.Step(Frame);
            System.Threading.Thread.Sleep(5);
        }
        return true;
    }

    /// <summary> Presses a key for one frame, as "key NAME" does. </summary>
    public static void Key(KeyCode key)
    {
        Host.KeyDown(key);
        Host.Step(Frame);
        Host.KeyUp(key);
        Host.Step(Frame);
    }

    /// <summary> Taps the button at PATH (from a root), as "tap PATH" does. </summary>
    public static void Tap(string path)
    {
        Button button = Find(path).GetComponent<Button>();
        if (!button.isActiveAndEnabled) throw new InvalidOperationException(path + " cannot be tapped");
        button.onClick.Invoke();
        Host.Step(Frame);
    }

    public static GameObject Find(string path)
    {
        return Program.Find(path);
    }

    public static string Text(string path)
    {
        GameObject go = Find(path);
        return go.GetComponent<InputField>() ? go.GetComponent<InputField>().text : go.GetComponent<Text>().text;
    }
}
