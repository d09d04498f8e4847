/*
 * Tests the game's framework components by building small trees of objects with RectTransforms in
 * code, activating them and stepping the engine host one frame at a time. Fresh and LoadText reset
 * the host and clear the static prefs and resource-manager fields through reflection. Tests that
 * change paths, culture or those statics put them back in a finally block, since the values are
 * process-wide and later tests read them. The scene-based tests instead start the whole game with
 * Scene.Start and drive it by taps, pointer events and axes, then check positions, texts and
 * enabled flags.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Telvelix;
using Telvelix.Characters;
using Telvelix.Dialog;
using Telvelix.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Job 16: the framework components a scene uses. Components the game's scene does not hold are
/// built here as a scene would hold them: inactive, fields set, then activated.
/// </summary>
public class ComponentTests
{
    /// <summary>
    /// Both private static fields cleared below, m_Default and m_Managers, are reached with these
    /// flags.
    /// </summary>
    const BindingFlags Static = BindingFlags.Static | BindingFlags.NonPublic;

    /// <summary> An empty engine whose prefs come from DATA, as a scene without the Game starting. </summary>
    static void Fresh(string data)
    {
        Host.Reset();
        Application.persistentDataPath = data;
        // Nulls TelvelixPrefs.m_Default, empties All and nulls TelvelixResource.m_Managers, so no
        // prefs or managers kept by an earlier test stay in these statics.
        typeof(TelvelixPrefs).GetField("m_Default", Static).SetValue(null, null);
        TelvelixPrefs.All.Clear();
        typeof(TelvelixResource).GetField("m_Managers", Static).SetValue(null, null);
    }

    /// <summary>
    /// if (parent) uses the engine's object-to-bool test, so a null parent leaves the object at the
    /// root.
    /// </summary>
    static GameObject UI(string name, Transform parent, float width, float height)
    {
        GameObject go = new GameObject(name);
        go.AddComponent<RectTransform>().sizeDelta = new Vector2(width, height);
        if (parent) go.transform.SetParent(parent);
        return go;
    }

    /// <summary> A TelvelixText over keys HELLO, BYE, TITLE and MISSING whose choice is kept under "language.key". </summary>
    static Text LoadText(string data)
    {
        Fresh(data);
        GameObject go = UI("Greeting", null, 160, 30);
        // Fields are set while the object is inactive, so they are already in place when
        // activation runs the components, as when a scene loads them.
        go.SetActive(false);
        Text text = go.AddComponent<Text>();
        TelvelixText resource = go.AddComponent<TelvelixText>();
        resource.Keys = new[] { "HELLO", "BYE", "TITLE", "MISSING" };
        resource.PrefName = "language.key";
        go.SetActive(true);
        // One frame is stepped so the text shows its first key before the caller reads it.
        Host.Step(Scene.Frame);
        return text;
    }

    [Fact]
    public void TelvelixTextShowsItsKeyFromLanguageAndScreenFilesAndKeepsTheChoice()
    {
        string resources = Host.ResourcesPath;
        // A new folder under the temp path for each run keeps the saved key choice apart from
        // other runs.
        string data = Path.Combine(Path.GetTempPath(), "arena-game-tests", Guid.NewGuid().ToString("N"));
        // Texts come from the Lang folder next to the test binaries; the previous resources path
        // is put back in finally.
        Host.ResourcesPath = Path.Combine(AppContext.BaseDirectory, "Lang");
        try
        {
            Text text = LoadText(data);
            TelvelixText resource = text.GetComponent<TelvelixText>();
            Assert.Equal("Hi", text.text);              // lang-en-land over lang (English, 800x480)
            resource.Next();
            Assert.Equal("Goodbye", text.text);         // lang-en, not lang-fr
            resource.Next();
            Assert.Equal("Wide title", text.text);      // lang-land, not lang-port
            resource.Next();
            Assert.Equal("MISSING", text.text);         // no value anywhere: the key itself
            resource.Next();
            Assert.Equal("Hi", text.text);              // Next wraps to the first key
            resource.Pre();
            Assert.Equal("Hi", text.text);              // Pre stops at the first key
            // Leaves the choice on the second key, BYE, which the reload below must bring back
            // from the prefs in the same data folder.
            resource.Next();

            text = LoadText(data);                      // the scene loaded again
            Assert.Equal("Goodbye", text.text);

            TelvelixResource.Managers = ResourceManager.From(SystemLanguage.French, ScreenOrientation.Portrait);
            Assert.Equal("Au revoir", text.text);       // a new manager refreshes the texts at once
            text.GetComponent<TelvelixText>().Next();
            Assert.Equal("Tall title", text.text);      // lang-port for a portrait manager
            TelvelixResource.Managers = ResourceManager.From(SystemLanguage.English, ScreenOrientation.LandscapeLeft);
            Assert.Equal("Wide title", text.text);      // a screen value follows a screen change
        }
        finally
        {
            // Puts the orientation, the resources path and a null manager cache back for later
            // tests, whatever the asserts above changed.
            Screen.orientation = ScreenOrientation.LandscapeLeft;
            Host.ResourcesPath = resources;
            typeof(TelvelixResource).GetField("m_Managers", Static).SetValue(null, null);
        }
    }

    [Fact]
    public void SavedValuesLoadBackFromTheDataFolderAndItsFilesAndFoldersKeepTheirPaths()
    {
        // dataPath and the current culture are process-wide, so both are saved here and restored
        // in finally.
        string dataPath = Application.dataPath;
        CultureInfo culture = CultureInfo.CurrentCulture;
        string data = Path.Combine(Path.GetTempPath(), "arena-game-tests", Guid.NewGuid().ToString("N"));
        try
        {
            Fresh(data);
            Application.dataPath = data;
            ResourceManager values = TelvelixResource.Managers;
            values.LoadValues("SPEED=1.5", false, true, false);     // a stored value of the language
            values.Save();
            values.Load();
            Assert.Equal("1.5", values.GetString("SPEED"));
            // German formatting writes decimals with a comma, so getting 1.5 here shows GetFloat
            // parses "1.5" without the current culture.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            Assert.Equal(1.5f, values.GetFloat("SPEED"));           // files keep the dot
            CultureInfo.CurrentCulture = culture;

            // lang-en under the data folder holds the value file written by Save; a copied PNG and
            // an empty old folder are added beside it.
            string lang = Path.Combine(data, "lang-en");
            Directory.CreateDirectory(Path.Combine(lang, "old"));
            File.Copy(Path.Combine(Host.ResourcesPath, "image", "chat_smiles", "smile.png"), Path.Combine(lang, "smile.png"));
            TelvelixPath[] files = TelvelixPath.FromData("lang-en").GetFiles();
            // Only the actual paths are sorted; the expected array is already in order, since
            // smile.png sorts before value.
            Assert.Equal(new[] { Path.Combine(lang, "smile.png"), Path.Combine(lang, "value") }, Array.ConvertAll(files, f => f.Path).OrderBy(f => f));
            Assert.Equal(new[] { Path.Combine(lang, "old") }, TelvelixPath.FromData("lang-en").GetDirectories());
            // The copied PNG must load as a sprite through its TelvelixPath.
            Assert.NotNull(Array.Find(files, f => f.Path.EndsWith(".png")).LoadSprite());
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
            Application.dataPath = dataPath;
            typeof(TelvelixResource).GetField("m_Managers", Static).SetValue(null, null);
        }
    }

    [Fact]
    public void LayoutAlignmentPlacesItsRectInItsParentOrAccordingObjectWhenItChanges()
    {
        Host.Reset();
        GameObject panel = UI("Panel", null, 200, 100);
        panel.SetActive(false);
        GameObject other = UI("Other", null, 400, 300);
        GameObject badge = UI("Badge", panel.transform, 50, 20);
        // The panel is 200 by 100 and the badge 50 by 20 with margin 10, 5, so TopLeft gives x =
        // -100 + 10 + 25 = -65 and y = 50 - 5 - 10 = 35.
        LayoutAlignment layout = badge.AddComponent<LayoutAlignment>();
        layout.Alignment = TelvelixAlignment.TopLeft;
        layout.Margin = new Vector2(10, 5);
        panel.SetActive(true);
        Host.Step(Scene.Frame);
        Assert.Equal(new Vector3(-65, 35), badge.transform.localPosition);   // left edge -90, top edge 45

        // Bottom right gives x = 100 - 10 - 25 = 65 and y = -50 + 5 + 10 = -35; changing Alignment
        // and stepping one frame is enough to move the badge.
        layout.Alignment = TelvelixAlignment.BottomRight;
        Host.Step(Scene.Frame);
        Assert.Equal(new Vector3(65, -35), badge.transform.localPosition);

        layout.Alignment = TelvelixAlignment.MiddleCenter;                  // margin ignored when centred
        Host.Step(Scene.Frame);
        Assert.Equal(Vector3.zero, badge.transform.localPosition);

        // With other, 400 by 300, as the reference and both it and the panel at the origin, top
        // right gives x = 200 - 10 - 25 = 165 and y = 150 - 5 - 10 = 135.
        layout.AccordingObject = other;
        layout.Alignment = TelvelixAlignment.TopRight;
        Host.Step(Scene.Frame);
        Assert.Equal(new Vector3(165, 135), badge.transform.localPosition);
    }

    [Fact]
    public void VisibleTurnsEveryUIBehaviourOfItsObjectOnAndOff()
    {
        Host.Reset();
        GameObject go = UI("Shield", null, 60, 30);
        go.SetActive(false);
        Image image = go.AddComponent<Image>();
        Button button = go.AddComponent<Button>();
        AudioSource sound = go.AddComponent<AudioSource>();
        Image icon = UI("Icon", go.transform, 20, 20).AddComponent<Image>();
        // Visible is added last and set hidden before activation, so the image and button already
        // on the object must be off after the first frame.
        Visible visible = go.AddComponent<Visible>();
        visible.IsVisible = false;
        go.SetActive(true);
        Host.Step(Scene.Frame);

        Assert.False(image.enabled);
        Assert.False(button.enabled);
        Assert.True(sound.enabled);        // not a UI behaviour
        Assert.True(icon.enabled);         // on a child
        Assert.True(visible.enabled);

        // Turning IsVisible back on takes effect at once, with no frame stepped.
        visible.IsVisible = true;
        Assert.True(image.enabled);
        Assert.True(button.enabled);
    }

    [Fact]
    public void ModelDialogButtonsCloseItAndRaiseOnButtonClickAndLoadDialogProgressSetsTheBar()
    {
        Game game = Scene.Start();
        LoadDialog loading = (LoadDialog)game.dlgLoading;
        // Progress is set twice, so the bar must show the latest value, not the first.
        loading.Progress = 0.25f;
        loading.Progress = 0.5f;
        Assert.Equal(0.5f, loading.LoadingBar.fillAmount);

        // The Alert tree gives the dialog the child names titleBar/title, content/contentText,
        // content/contentImage and buttons/btnOK, btnCancel, btnOption, which the asserts below
        // expect it to find.
        GameObject go = UI("Alert", Scene.Find("Canvas/Dialogs").transform, 400, 300);
        go.SetActive(false);
        Text title = UI("title", UI("titleBar", go.transform, 400, 40).transform, 160, 30).AddComponent<Text>();
        GameObject content = UI("content", go.transform, 400, 200);
        Text contentText = UI("contentText", content.transform, 160, 30).AddComponent<Text>();
        Image contentImage = UI("contentImage", content.transform, 30, 30).AddComponent<Image>();
        GameObject buttons = UI("buttons", go.transform, 400, 40);
        buttons.AddComponent<TelvelixLayout>();
        Button[] all = new Button[3];
        string[] names = { "btnOK", "btnCancel", "btnOption" };
        for (int i = 0; i < 3; i++) all[i] = UI(names[i], buttons.transform, 80, 30).AddComponent<Button>();
        ModelDialog dialog = go.AddComponent<ModelDialog>();
        List<Button> clicked = new List<Button>();
        dialog.OnButtonClick += (dlg, b) => { Assert.Same(dialog, dlg); clicked.Add(b); };

        // Show and one frame come before Title, Text and Image are set, and each setter must reach
        // its child at once.
        dialog.Show();
        Host.Step(Scene.Frame);
        dialog.Title = "Warning";
        dialog.Text = "Leave the arena?";
        Sprite sprite = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f));
        dialog.Image = sprite;
        Assert.Equal("Warning", title.text);
        Assert.Equal("Leave the arena?", contentText.text);
        Assert.Same(sprite, contentImage.sprite);

        // Each of the three buttons is tapped on a newly shown dialog; each tap must close it and
        // raise OnButtonClick exactly once with that button.
        foreach (Button button in all)
        {
            dialog.Show();
            Host.Step(Scene.Frame);
            clicked.Clear();
            Scene.Tap("Canvas/Dialogs/Alert/buttons/" + button.name);
            Assert.False(dialog.IsShowing);
            Assert.Equal(new[] { button }, clicked);
        }

        dialog.Show();                  // a shown dialog whose parent is hidden still closes
        go.transform.parent.gameObject.SetActive(false);
        // CloseLast must return true, deactivate the dialog's own object and drop it from All,
        // even with the parent inactive.
        Assert.True(TelvelixDialog.CloseLast());
        Assert.False(go.activeSelf);
        Assert.DoesNotContain(dialog, TelvelixDialog.All);
    }

    /// <summary>
    /// The class and its Arrow field carry GUIAttribute; the test expects Arrow to be filled with
    /// the child object named Arrow after one frame.
    /// </summary>
    [GUIAttribute(true)]
    public class Probe : TelvelixComponent
    {
        [GUIAttribute(true, "Arrow")] public GameObject Arrow;
    }

    /// <summary> Ends after one frame each time it is started; Reset starts it over. </summary>
    class OneFrame : System.Collections.IEnumerator
    {
        public int Runs;
        bool done;
        public object Current { get { return null; } }
        /// <summary>
        /// MoveNext yields once and then ends, counting each yield in Runs, so three runs are only
        /// possible if Reset is called between starts.
        /// </summary>
        public bool MoveNext() { if (done) return false; done = true; Runs++; return true; }
        public void Reset() { done = false; }
    }

    [Fact]
    public void TelvelixComponentBindsMarkedFieldsGivesItsWorldPositionAndRepeatsADelayedCoroutine()
    {
        Host.Reset();
        GameObject holder = UI("Holder", null, 100, 100);
        holder.transform.localPosition = new Vector3(100, 50);
        GameObject go = UI("Probe", holder.transform, 20, 20);
        go.transform.localPosition = new Vector3(10, 0);
        GameObject arrow = UI("Arrow", go.transform, 5, 5);
        Probe probe = go.AddComponent<Probe>();
        Host.Step(Scene.Frame);
        Assert.Same(arrow, probe.Arrow);
        // The holder at (100, 50) plus the probe's local (10, 0) gives a world position of (110,
        // 50).
        Assert.Equal(new Vector3(110, 50), probe.WorldPosition);

        OneFrame routine = new OneFrame();
        // After half a second of frames, with 0f and 3 as the extra arguments, the routine must
        // have run three times.
        probe.StartCoroutine(routine, 0f, 3);
        Scene.Run(0.5f);
        Assert.Equal(3, routine.Runs);
    }

    [Fact]
    public void TelvelixTransformMovesAndTurnsToTheTargetItsHandlersSet()
    {
        Host.Reset();
        TelvelixTransform mover = UI("Mover", null, 20, 20).AddComponent<TelvelixTransform>();
        // Each handler replaces the requested target, so MoveTo (30, 0) must end at (0, -30) and
        // RotateTo zero must end at 90 degrees on z.
        mover.OnMoving += (t, e) => { e.Target = new Vector3(0, -30); return e; };
        mover.OnRotating += (t, e) => { e.Target = new Vector3(0, 0, 90); return e; };
        Host.Step(Scene.Frame);
        // The asserts follow with no frame stepped, so with 100000 as the last argument the move
        // and the turn must already be complete.
        mover.MoveTo(new Vector3(30, 0), 100000);
        mover.RotateTo(0, 0, 0, 100000);
        Assert.Equal(new Vector3(0, -30), mover.transform.localPosition);
        Assert.Equal(90f, mover.transform.localEulerAngles.z, 3);
    }

    [Fact]
    public void TelvelixLogWritesToItsTextAndAppendsToItsFile()
    {
        Host.Reset();
        Text box = UI("Log", null, 300, 100).AddComponent<Text>();
        // Each run gets its own log file, which starts as "old;" so the asserts show Write and
        // Error append instead of overwriting.
        string file = Path.Combine(Path.GetTempPath(), "arena-game-tests", Guid.NewGuid().ToString("N") + ".log");
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        File.WriteAllText(file, "old;");
        TelvelixLog.textBox = box;
        TelvelixLog.file = file;
        try
        {
            TelvelixLog.Write("first;");
            TelvelixLog.Error("second;");
            // The text box holds only what was written after it was set, while the file keeps its
            // old content in front.
            Assert.Equal("first;second;", box.text);
            Assert.Equal("old;first;second;", File.ReadAllText(file));
        }
        finally
        {
            // textBox and file are static, so they are cleared for the tests that follow.
            TelvelixLog.textBox = null;
            TelvelixLog.file = null;
        }
    }

    [Fact]
    public void JoystickDragMovesAndTurnsTheMainCharacterUntilReleasedAndKeysMoveItToo()
    {
        Game game = Scene.Start();
        Scene.Tap("Canvas/Home/Play");
        Joystick2D stick = Scene.Find("Canvas/Action/Joystick").GetComponent<Joystick2D>();
        Transform main = game.MainCharacter.transform;
        Transform content = game.Content.transform;
        Transform body = game.MainCharacter.telvelixTransform.RotateObject.transform;
        Quaternion facing = body.localRotation;

        // A press at (40, 0), to the right of the stick's centre, must walk the main character
        // right and turn its body.
        stick.OnPointerDown(new PointerEventData { position = new Vector2(40, 0) });
        Scene.Run(0.5f);
        Assert.True(main.localPosition.x > 10, "moved right: " + main.localPosition);
        Assert.Equal(-main.localPosition.x, content.localPosition.x, 3);    // the map moves the other way
        Assert.NotEqual(facing, body.localRotation);

        stick.OnDrag(new PointerEventData { position = new Vector2(0, 40) });
        Scene.Run(0.5f);
        Assert.True(main.localPosition.y > 10, "moved up: " + main.localPosition);

        // After release the state is still Walking, but the position must not change over the next
        // half second.
        stick.OnPointerUp(new PointerEventData { position = new Vector2(0, 40) });
        Assert.Equal(TelvelixCharacterState.Walking, game.MainCharacter.State);
        Vector3 stopped = main.localPosition;
        Scene.Run(0.5f);
        Assert.Equal(stopped, main.localPosition);

        // Horizontal at -1 for half a second must move the character more than 10 units left of
        // where it stopped; the axis is set back to 0 before the assert so it does not carry over.
        Host.SetAxis("Horizontal", -1);
        Scene.Run(0.5f);
        Host.SetAxis("Horizontal", 0);
        Assert.True(main.localPosition.x < stopped.x - 10, "moved left: " + main.localPosition);
    }

    [Fact]
    public void JoystickHoldsThePointerOnItsCircleInTheDragDirection()
    {
        Scene.Start();
        Joystick2D stick = Scene.Find("Canvas/Action/Joystick").GetComponent<Joystick2D>();   // radius 60
        // Radius 60: (300, 400) has length 500, so it scales by 60 / 500 = 0.12 to (36, 48); a
        // drag along one axis is held at 60 on that axis.
        Vector2[] drags = { new Vector2(300, 400), new Vector2(-300, -400), new Vector2(300, 0), new Vector2(-300, 0), new Vector2(0, -300) };
        Vector2[] held = { new Vector2(36, 48), new Vector2(-36, -48), new Vector2(60, 0), new Vector2(-60, 0), new Vector2(0, -60) };
        for (int i = 0; i < drags.Length; i++)
        {
            stick.OnDrag(new PointerEventData { position = drags[i] });
            Assert.Equal(held[i], stick.PointerImage.rectTransform.anchoredPosition);
        }
    }
}
