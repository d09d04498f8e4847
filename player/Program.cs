/*
 * Drives the game without Unity's player: it reads the data-directory and server options, builds
 * the scene, then steps the host in fixed 1/30-second frames while a background thread queues
 * lines from standard input. A command is taken only once game time reaches the busy time that the
 * previous command returned, so "hold" and "wait" span many frames and the other commands cost
 * none. Find resolves slash paths through Children, and PathOf writes the same path syntax back,
 * so a path printed by "show" can be given to "tap" or "type".
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Telvelix.Dialog;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Plays the part of Unity's player: builds the scene, runs the frame loop at 30 frames a second
/// and reads commands, one a line, from standard input. The screen is shown as text by "show".
/// </summary>
public static class Program
{
    /// <summary>
    /// The step used for every frame, both as game time and as real-time pacing; 30 steps make one
    /// game second.
    /// </summary>
    const float FrameSeconds = 1f / 30f;

    public static int Main(string[] args)
    {
        string server = null;
        string data = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".arena-game");
        // Arguments are read in pairs, and a lone trailing argument is ignored because the loop
        // stops when i + 1 reaches the length. Any unknown flag prints the usage and exits with
        // code 2.
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            if (args[i] == "--server") server = args[i + 1];
            else if (args[i] == "--data") data = args[i + 1];
            else { Console.Error.WriteLine("usage: Player [--server URL] [--data DIR]"); return 2; }
        }
        // Both paths are set before SceneBuilder.Build, so anything created there already sees
        // them.
        Directory.CreateDirectory(data);
        Application.persistentDataPath = data;
        Application.dataPath = AppContext.BaseDirectory;

        SceneBuilder.Build(server);
        Console.WriteLine("Game started. Commands: tap PATH, type PATH TEXT, key NAME, press X Y, hold AXIS VALUE SECONDS, wait SECONDS, show, quit");

        // Standard input is read on its own thread so that a blocking ReadLine never stalls the
        // frame loop; the collection hands each line across threads.
        BlockingCollection<string> lines = new BlockingCollection<string>();
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null) lines.Add(line);
            // Marking the end of input lets the loop quit once the queue is drained, instead of
            // waiting for lines that will never come.
            lines.CompleteAdding();
        }) { IsBackground = true }.Start();

        // One frame is stepped before the stopwatch starts, so the scene has run once before any
        // command is read.
        Host.Step(FrameSeconds);
        Stopwatch clock = Stopwatch.StartNew();
        // Game seconds stepped since the stopwatch started, compared with real elapsed time to
        // pace the loop.
        float frameClock = 0f;
        // The game time at which the last command stops keeping the player busy.
        float busyUntil = 0f;
        float gameTime = 0f;
        while (!Host.HasQuit)
        {
            // Example: "hold Horizontal 1 2" taken at gameTime 0 returns 2, so the axis stays set
            // for about 60 frames. Once gameTime reaches 2, both axes are reset and the next
            // command may be taken.
            if (gameTime >= busyUntil)
            {
                // Axes are zeroed on every idle frame, which is what ends a hold.
                Host.SetAxis("Horizontal", 0);
                Host.SetAxis("Vertical", 0);
                // At most one command is taken per frame; a command that takes no time lets the
                // next one be taken on the following frame.
                if (lines.TryTake(out string line)) busyUntil = gameTime + Run(line.Trim());
                else if (lines.IsCompleted) { Host.Quit(); break; }
            }
            Host.Step(FrameSeconds);
            gameTime += FrameSeconds;
            frameClock += FrameSeconds;
            // Milliseconds by which stepped game time runs ahead of real time. Example: after 3
            // frames frameClock is 0.1; with 0.04 s elapsed, the loop sleeps 60 ms. When the loop
            // falls behind, the value is zero or negative, so frames run back to back until they
            // catch up.
            int ahead = (int)((frameClock - clock.Elapsed.TotalSeconds) * 1000);
            if (ahead > 0) Thread.Sleep(ahead);
        }
        Console.WriteLine("Game ended.");
        return 0;
    }

    /// <summary> Runs one command; returns the game seconds it keeps the player busy. </summary>
    static float Run(string line)
    {
        // An empty line is no command and takes no game time.
        if (line.Length == 0) return 0;
        // The line is split only at its first space, so rest keeps any inner spaces, which "type"
        // needs for its text.
        string[] words = line.Split(' ', 2);
        string rest = words.Length > 1 ? words[1].Trim() : string.Empty;
        switch (words[0])
        {
            case "tap":
                {
                    // Only an active, enabled Button is clicked, by invoking its onClick listeners
                    // directly. A path that finds nothing, or an object without a Button, is
                    // reported instead.
                    GameObject go = Find(rest);
                    Button button = go ? go.GetComponent<Button>() : null;
                    if (!button || !button.isActiveAndEnabled) Console.WriteLine("cannot tap " + rest);
                    else button.onClick.Invoke();
                    return 0;
                }
            case "type":
                {
                    // The first space in rest separates the path from the text. Example: "type
                    // Canvas/Home/Name Ann Lee" sets the field to "Ann Lee", and a path with no
                    // text clears the field.
                    int space = rest.IndexOf(' ');
                    string path = space < 0 ? rest : rest.Substring(0, space);
                    GameObject go = Find(path);
                    InputField field = go ? go.GetComponent<InputField>() : null;
                    if (!field || !field.isActiveAndEnabled) Console.WriteLine("cannot type in " + path);
                    else field.text = space < 0 ? string.Empty : rest.Substring(space + 1);
                    return 0;
                }
            case "key":
                {
                    // Key names are matched to KeyCode ignoring case. The key is held down for
                    // exactly one stepped frame and released within this call, so it costs no busy
                    // time.
                    if (!Enum.TryParse(rest, true, out KeyCode key)) { Console.WriteLine("unknown key " + rest); return 0; }
                    Host.KeyDown(key);
                    Host.Step(FrameSeconds);
                    Host.KeyUp(key);
                    return 0;
                }
            case "press":
                {
                    string[] a = rest.Split(' ');
                    if (a.Length != 2 || !float.TryParse(a[0], out float x) || !float.TryParse(a[1], out float y))
                    {
                        Console.WriteLine("usage: press X Y");
                        return 0;
                    }
                    // The mouse button is down for one frame at the given position and is released
                    // at the same place.
                    Host.SetMouse(new Vector3(x, y), true);
                    Host.Step(FrameSeconds);
                    Host.SetMouse(new Vector3(x, y), false);
                    return 0;
                }
            case "hold":
                {
                    string[] a = rest.Split(' ');
                    // The axis name is not checked here. The value is set now, and the returned
                    // seconds stop Main from resetting it until that much game time has passed.
                    if (a.Length != 3 || !float.TryParse(a[1], out float value) || !float.TryParse(a[2], out float seconds))
                    {
                        Console.WriteLine("usage: hold AXIS VALUE SECONDS");
                        return 0;
                    }
                    Host.SetAxis(a[0], value);
                    return seconds;
                }
            case "wait":
                {
                    if (!float.TryParse(rest, out float seconds)) { Console.WriteLine("usage: wait SECONDS"); return 0; }
                    return seconds;
                }
            case "show":
                Show();
                return 0;
            case "quit":
                Host.Quit();
                return 0;
            default:
                Console.WriteLine("unknown command: " + line);
                return 0;
        }
    }

    /// <summary>
    /// Finds an object by its path from a root, e.g. "Canvas/Home/Play". Among siblings that share
    /// a name, the first is NAME and the later ones NAME#2, NAME#3 and so on.
    /// </summary>
    public static GameObject Find(string path)
    {
        GameObject found = null;
        foreach (string part in path.Split('/'))
        {
            int hash = part.LastIndexOf('#');
            // A suffix counts only when '#' is not the first character and the number after it is
            // 2 or more. "Hand#3" skips two earlier "Hand" siblings, while "Hand#1", "#2" and
            // "A#x" are matched as whole names.
            int nth = hash > 0 && int.TryParse(part.Substring(hash + 1), out int n) && n >= 2 ? n - 1 : 0;
            string name = nth > 0 ? part.Substring(0, hash) : part;
            // found is null on the first part, so that part is matched among the roots; destroyed
            // children fail the bool test before any name is compared.
            found = Children(found).Where(g => g && g.name == name).Skip(nth).FirstOrDefault();
            // Any part that matches nothing ends the search with null.
            if (!found) return null;
        }
        return found;
    }

    /// <summary> The children of parent in order, or the roots for null. </summary>
    static IEnumerable<GameObject> Children(GameObject parent)
    {
        // A null or destroyed parent yields the roots, which lets Find and PathOf treat the top
        // level like any other level.
        if (!parent) return Host.Roots;
        return Enumerable.Range(0, parent.transform.childCount).Select(i => parent.transform.GetChild(i).gameObject);
    }

    static string PathOf(Transform t)
    {
        GameObject parent = t.parent ? t.parent.gameObject : null;
        // Counts the earlier siblings with the same name, the inverse of Find's suffix: the third
        // sibling named "Bot" prints as "Bot#3", and the first stays plain.
        int before = Children(parent).TakeWhile(g => g != t.gameObject).Count(g => g && g.name == t.name);
        return (parent ? PathOf(t.parent) + "/" : string.Empty) + t.name + (before > 0 ? "#" + (before + 1) : string.Empty);
    }

    /// <summary> Prints the screen: layouts and dialogs, texts, fields, images and buttons. </summary>
    static void Show()
    {
        // Reads Game.Instance directly, so it needs the scene to be built first.
        Game game = Game.Instance;
        Console.WriteLine("state " + game.State);
        foreach (GameObject layout in new[] { game.homeLayout, game.actionLayout })
            if (layout.activeInHierarchy) Console.WriteLine("layout " + PathOf(layout.transform));
        List<Component> all = new List<Component>();
        foreach (GameObject root in Host.Roots)
            if (root && root.activeInHierarchy) all.AddRange(root.GetComponentsInChildren<Component>(false));
        // Each component prints at most one line, chosen by the first case it matches in this
        // order.
        foreach (Component c in all)
        {
            string path = PathOf(c.transform);
            if (c is TelvelixDialog d && d.isActiveAndEnabled) Console.WriteLine("dialog " + path);
            else if (c is Text t && t.isActiveAndEnabled && !string.IsNullOrEmpty(t.text)) Console.WriteLine("text " + path + " = " + t.text.Replace("\r\n", " | ").Replace("\n", " | "));
            else if (c is InputField f && f.isActiveAndEnabled) Console.WriteLine("input " + path + " = " + f.text);
            else if (c is Button b && b.isActiveAndEnabled) Console.WriteLine("button " + path + Sprite(b.GetComponent<Image>()));
            else if (c is Character fighter && fighter.isActiveAndEnabled)
            {
                Vector3 p = fighter.transform.localPosition;
                string smile = fighter.smileImage.gameObject.activeSelf && fighter.smileImage.sprite ? ", smile " + fighter.smileImage.sprite.name : string.Empty;
                Console.WriteLine("fighter " + path + " at (" + p.x.ToString("0") + ", " + p.y.ToString("0") + "), health " + fighter.Heart.Value + "/" + fighter.Heart.Max + ", " + fighter.State + smile);
            }
            else if (c is AudioSource a && a.isPlaying) Console.WriteLine("sound " + path + (a.mute ? " (muted)" : " playing"));
            else if (c is Image i && i.isActiveAndEnabled && !c.GetComponent<Button>() && i.sprite && !path.StartsWith("Canvas/Content")) Console.WriteLine("image " + path + Sprite(i));
        }
    }

    static string Sprite(Image image)
    {
        // Returns the bracketed sprite name, or an empty string when the image or its sprite is
        // missing.
        return image && image.sprite ? " [" + image.sprite.name + "]" : string.Empty;
    }
}
