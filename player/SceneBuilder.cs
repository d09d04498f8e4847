/*
 * Assembles the game's scene in code: a canvas holding the arena with its fighters, the home and
 * action layouts and the hidden dialogs, plus a Game object whose fields are assigned one by one.
 * Small factories (UI, Img, Label, Btn, Sound, Blank) create named RectTransform objects and
 * components. Dialog, Shop and AddCharacter compose these into fixed child layouts, and Wire binds
 * animation-end callbacks through a non-public event. Build keeps the canvas and the Game object
 * inactive while it sets fields and activates them only at the end. Each fighter is likewise built
 * inactive and activated only after it has been parented.
 */
using System.Reflection;
using Telvelix;
using Telvelix.Dialog;
using Telvelix.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Builds, in code, the one scene the game's scripts expect: the Game object with everything its
/// fields point at, the arena with the main character and the bots, the layouts, dialogs and the
/// catalogue of characters and skills. Sprites are blank placeholders.
/// </summary>
public static class SceneBuilder
{
    /// <summary>
    /// Builds the scene inactive, then activates it, so every component wakes with its fields set,
    /// as when Unity loads a scene.
    /// </summary>
    public static Game Build(string serverHost = null, int botCount = 3)
    {
        // The canvas is sized to the current screen and deactivated before any child is added.
        // Fighters activate themselves in AddCharacter, but they stay inactive in the hierarchy
        // until the canvas is activated.
        GameObject canvas = UI("Canvas", null, Screen.width, Screen.height);
        canvas.SetActive(false);
        // The arena. Its fighters come before the Game object, so they start first.
        GameObject content = UI("Content", canvas.transform, 1600, 1200);
        // Every fighter starts at the arena's origin; the main fighter is added first, and the
        // bots follow as Bot1 to BotN.
        Character main = AddCharacter(content.transform, "Main", false, Vector3.zero);
        for (int i = 1; i <= botCount; i++) AddCharacter(content.transform, "Bot" + i, true, Vector3.zero);

        // The Game object is a root outside the canvas and stays inactive while its fields are
        // assigned.
        GameObject gameObject = new GameObject("Game");
        gameObject.SetActive(false);
        Game game = gameObject.AddComponent<Game>();
        ((TelvelixGame)game).MainCharacter = main;
        game.Content = content;
        // Without a server argument, the web server's host is left as it is.
        if (!string.IsNullOrEmpty(serverHost)) game.WebServer.Host = serverHost;
        game.CanvasScaler = canvas.AddComponent<CanvasScaler>();
        game.soundOnSprite = Blank("sound on");
        game.soundOffSprite = Blank("sound off");
        // The music and click sources are plain children of the Game object, outside the canvas.
        game.BkgHomeSound = Sound("HomeMusic", gameObject.transform);
        game.BkgPlayingSound = Sound("PlayingMusic", gameObject.transform);
        game.BkgShopSound = Sound("ShopMusic", gameObject.transform);
        game.ClickSound = Sound("Click", gameObject.transform);
        game.MainDeathSound = Sound("MainDeath", gameObject.transform);
        game.analytics = gameObject.AddComponent<GoogleAnalyticsAndroidV4>();
        // Each count is the request count for its BuyType, matching its description: the giant
        // needs 10 knockouts and the monk a combo of 3.
        game.SupportCharacters = new CharacterInfo[]
        {
            Char(1, "Boxer", BuyType.Ads, 0, "A plain fighter with quick hands."),
            Char(2, "Ninja", BuyType.Ads, 2, "Watch two videos to unlock the ninja."),
            Char(3, "Giant", BuyType.Knockout, 10, "Knock out ten fighters to unlock the giant."),
            Char(4, "Monk", BuyType.Combo, 3, "Reach a combo of three to unlock the monk."),
        };
        // After the name, the arguments are BuyType, request count, Value, EachSecond, Duration
        // and ReuseAfterSecond. "Run", for example, needs 1 ad and gives x2 for 5 s, reusable
        // after 5 s.
        game.SupportSkills = new SkillInfo[]
        {
            Skill(1, SkillType.BigHand, "Big hand", BuyType.Ads, 0, 2, 0, 5, 5, "Hands grow x#value for #duration sec"),
            Skill(2, SkillType.DoubleHand, "Double hand", BuyType.Ads, 0, 2, 0, 5, 5, "Punch with both hands for #duration sec"),
            Skill(3, SkillType.Heart, "Heart", BuyType.Ads, 0, 10, 1, 6, 5, SkillInfo.DEF_DESC_FORMAT),
            Skill(4, SkillType.Invisibility, "Invisibility", BuyType.Ads, 0, 0, 0, 5, 5, "Nobody can hit you for #duration sec"),
            Skill(5, SkillType.MoveSpeed, "Run", BuyType.Ads, 1, 2, 0, 5, 5, "Run x#value faster for #duration sec"),
            Skill(6, SkillType.SkillSpeed, "Fast hands", BuyType.Ads, 2, 2, 0, 5, 5, "Punch x#value faster for #duration sec"),
        };

        // Home.
        GameObject home = UI("Home", canvas.transform, Screen.width, Screen.height);
        game.homeLayout = home;
        game.InputMainCharacterName = UI("Name", home.transform, 200, 30).AddComponent<InputField>();
        Btn("Play", home.transform, () => game.Resume(true));
        // Only the button's Image is stored; the Button and its SwitchSound listener stay on the
        // same object.
        game.homeSoundButton = Btn("Sound", home.transform, game.SwitchSound).GetComponent<Image>();
        Btn("Shop", home.transform, () => game.dlgShop_Char.Show());
        GameObject avatar = UI("Avatar", home.transform, 100, 100);
        game.avatarBody = Img("Body", avatar.transform);
        game.avatarLeftHand = Img("LeftHand", avatar.transform);
        game.avatarRightHand = Img("RightHand", avatar.transform);
        GameObject last = UI("LastResult", home.transform, 200, 100);
        game.rsComboText = Label("Combo", last.transform);
        game.rsKnockOutText = Label("Knockout", last.transform);
        game.rsKillDeathText = Label("KillDeath", last.transform);
        game.rsGameTimeText = Label("Time", last.transform);
        GameObject best = UI("Best", home.transform, 200, 100);
        game.bestComboText = Label("Combo", best.transform);
        game.bestKnockOutText = Label("Knockout", best.transform);
        game.bestKillDeathText = Label("KillDeath", best.transform);
        game.bestGameTimeText = Label("Time", best.transform);
        Btn("AppInfo", home.transform, game.OpenURL_AppInfo);
        Btn("MoreApps", home.transform, game.OpenURL_MoreApp);
        Btn("Publisher", home.transform, game.AppInfo);
        GameObject ads = UI("AdsTest", home.transform, 300, 60);
        // Indexes 0, 1 and 2 pair with Video, Fullscreen and Banner. Copying i into index gives
        // each closure its own value; otherwise every closure would share the loop variable and
        // see 3.
        for (int i = 0; i < 3; i++)
        {
            int index = i;
            string name = new string[] { "Video", "Fullscreen", "Banner" }[i];
            Btn("Load" + name, ads.transform, () => game.testLoadAds(index));
            Btn("Show" + name, ads.transform, () => game.testShowAds(index));
        }
        game.log = Label("Log", home.transform);

        // Playing.
        GameObject action = UI("Action", canvas.transform, Screen.width, Screen.height);
        game.actionLayout = action;
        // The exp bar is a TelvelixImage, and its text label is a child of the bar.
        game.ExpBarImage = UI("ExpBar", action.transform, 300, 20).AddComponent<TelvelixImage>();
        game.ExpBarText = Label("Text", game.ExpBarImage.transform);
        game.playSoundButton = Btn("Sound", action.transform, game.SwitchSound).GetComponent<Image>();
        Btn("Pause", action.transform, () => game.Pause(true));
        game.topList_Names = Label("TopNames", action.transform);
        game.topList_Score = Label("TopScores", action.transform);
        game.playScore = Label("Score", action.transform);
        game.timeCouterText = Label("TimeCounter", action.transform);
        // The time counter and the combo text start hidden.
        game.timeCouterText.gameObject.SetActive(false);
        game.comboText = Label("Combo", action.transform);
        game.comboAnimator = game.comboText.gameObject.AddComponent<Animator>();
        // The combo text's animation end is bound to onComboAnimatorCompleted, just as the
        // fighters' effects are bound.
        Wire(game.comboText.gameObject.AddComponent<AnimatorEvent>(), game.onComboAnimatorCompleted);
        game.comboText.gameObject.SetActive(false);
        // These lambdas read game.MainCharacter when clicked rather than when built, so they
        // follow any later change to it.
        game.skillButton = SkillButton("Attack", action.transform, () => game.MainCharacter.Attack());
        game.skillButton_1 = SkillButton("Skill1", action.transform, () => game.MainCharacter.StartSkillCoroutine(1));
        game.skillButton_2 = SkillButton("Skill2", action.transform, () => game.MainCharacter.StartSkillCoroutine(2));
        Btn("Smile", action.transform, () => game.dlgSmile.Show());
        GameObject joystick = UI("Joystick", action.transform, 120, 120);
        Joystick2D stick = joystick.AddComponent<Joystick2D>();
        stick.PointerImage = Img("Pointer", joystick.transform);

        // Dialogs, hidden until shown.
        GameObject dialogs = UI("Dialogs", canvas.transform, Screen.width, Screen.height);
        // Shop returns the dialog and hands back its Content through the out parameter, which is
        // assigned to the dialog right after.
        game.dlgShop_Char = Shop<ShopCharacterDialog, CharacterCard>("ShopCharacter", dialogs.transform, out GameObject charContent);
        game.dlgShop_Char.Content = charContent;
        game.dlgShop_Skill = Shop<ShopSkillDialog, SkillCard>("ShopSkill", dialogs.transform, out GameObject skillContent);
        game.dlgShop_Skill.Content = skillContent;

        GameObject over = Dialog("GameOver", dialogs.transform, "Game over", null, "Close");
        game.dlgGameOver = over.AddComponent<GameOverDialog>();
        Btn("Watch", over.transform, game.dlgGameOver.WatchGameOverAds);
        // GameOverDialog's empty OnCreate looks nothing up: the scene sets its content text and
        // wires its Close button, as the inspector would.
        game.dlgGameOver.ContentText = over.transform.GetChild(1).GetChild(0).GetComponent<Text>();
        // Dialog creates titleBar, content and buttons as children 0, 1 and 2. With no OK text,
        // the only button, child 0 of buttons, is Cancel labelled "Close". The Watch button added
        // above is child 3, so it shifts neither index.
        over.transform.GetChild(2).GetChild(0).GetComponent<Button>().onClick.AddListener(game.dlgGameOver.Close);

        GameObject quit = Dialog("Quit", dialogs.transform, "Quit", "OK", "Cancel");
        game.dlgQuitApp = quit.AddComponent<ModelDialog>();
        // Child 1 is content and its child 0 is contentText. With both texts given, buttons holds
        // btnOK at 0 and btnCancel at 1.
        quit.transform.GetChild(1).GetChild(0).GetComponent<Text>().text = "Quit the game?";
        quit.transform.GetChild(2).GetChild(0).GetComponent<Button>().onClick.AddListener(() => game.Close(true));
        quit.transform.GetChild(2).GetChild(1).GetComponent<Button>().onClick.AddListener(game.Close_QuitGameDialog);

        GameObject smile = Dialog("Smile", dialogs.transform, "Smile", null, "Cancel");
        // Each sprite found under that resource path becomes a button named after it, with its
        // sprite set and no click listener. If none are found, the dialog keeps only its standard
        // children.
        Sprite[] smiles = Resources.LoadAll<Sprite>("image/chat_smiles");
        foreach (Sprite s in smiles) Btn(s.name, smile.transform, null).GetComponent<Image>().sprite = s;
        game.dlgSmile = smile.AddComponent<ModelDialog>();

        GameObject loading = UI("Loading", dialogs.transform, 200, 40);
        // The loading bar starts empty, and the LoadDialog component is disabled until it is used.
        LoadDialog load = loading.AddComponent<LoadDialog>();
        load.LoadingBar = Img("Bar", loading.transform);
        load.LoadingBar.fillAmount = 0;
        load.enabled = false;
        game.dlgLoading = load;

        // Activation happens only now, after every field above has been set.
        gameObject.SetActive(true);
        canvas.SetActive(true);
        return game;
    }

    /// <summary> A fighter under the arena: the objects and components Character looks up. </summary>
    public static Character AddCharacter(Game game, string name, bool ai, Vector3 position)
    {
        // Adds a fighter under an already built game's arena, through the same builder Build uses.
        return AddCharacter(game.Content.transform, name, ai, position);
    }

    static Character AddCharacter(Transform content, string name, bool ai, Vector3 position)
    {
        // The root is created with no parent and kept inactive, so it is activated only once every
        // reference is set and it sits in the arena.
        GameObject root = UI(name, null, 60, 60);
        root.SetActive(false);
        TelvelixTransform move = root.AddComponent<TelvelixTransform>();
        root.AddComponent<Animator>();
        root.AddComponent<CircleCollider2D>().radius = 15;
        Character c = root.AddComponent<Character>();
        c.Level = new Range("level", string.Empty, 1, 1, 5);
        c.Heart = new Range("heart", string.Empty, 0, 0, 100);

        GameObject body = UI("Character", root.transform, 60, 60);
        // The "Character" child holding the body, arrow and hands is the RotateObject. The name,
        // hearts, smile and effects hang from the root instead.
        move.RotateObject = body;
        c.BodyImage = Img("Body", body.transform);
        c.ArrowImage = Img("Arrow", body.transform, 0, 80);
        c.LeftHandImage = Hand("LeftHand", body.transform, true);
        c.RightHandImage = Hand("RightHand", body.transform, false);

        c.NameText = Label("Name", root.transform, 0, 45);
        GameObject hearts = UI("Hearts", root.transform, 16, 5, 0, 35);
        c.HeartLayout = hearts.AddComponent<TelvelixLayout>();
        // Eight 16x5 heart images sit inside the HeartLayout.
        for (int i = 0; i < 8; i++) UI("Heart" + i, hearts.transform, 16, 5).AddComponent<TelvelixImage>();
        c.smileImage = Img("Smile", root.transform, 0, 60);
        // The smile starts hidden; "show" reports it only while its object is active and has a
        // sprite.
        c.smileImage.gameObject.SetActive(false);
        // Pow and Knockout bind their completion callbacks, while the Run effect gets no
        // AnimatorEvent.
        c.PowAnimator = Effect("Pow", root.transform, c.onPowAnimatorCompleted);
        c.KnockoutAnimator = Effect("Knockout", root.transform, c.onKnockOutAnimatorCompleted);
        c.effectRunAnimator = Effect("Run", root.transform, null);
        c.EatSound = Sound("Eat", root.transform);
        c.LevelUpSound = Sound("LevelUp", root.transform);
        c.DeathSound = Sound("Death", root.transform);
        // Only bots receive an AICharacter, added after the Character component.
        if (ai) root.AddComponent<AICharacter>();

        // The root is parented before its position is set, so the position is relative to the
        // arena.
        root.transform.SetParent(content);
        root.transform.localPosition = position;
        root.SetActive(true);
        return c;
    }

    static Image Hand(string name, Transform parent, bool left)
    {
        // Each hand is an Image with a NormalSkill marking its side, its own TelvelixTransform and
        // a trigger collider of radius 10, plus an inner image named "hand".
        Image hand = Img(name, parent);
        NormalSkill skill = hand.gameObject.AddComponent<NormalSkill>();
        skill.IsHandLeft = left;
        hand.gameObject.AddComponent<TelvelixTransform>();
        CircleCollider2D collider = hand.gameObject.AddComponent<CircleCollider2D>();
        collider.isTrigger = true;
        collider.radius = 10;
        Img("hand", hand.transform);
        return hand;
    }

    static Animator Effect(string name, Transform parent, UnityAction completed)
    {
        // Returns the Animator on a hidden 60x60 object; the end callback is bound only when one
        // is given.
        GameObject go = UI(name, parent, 60, 60);
        Animator animator = go.AddComponent<Animator>();
        if (completed != null) Wire(go.AddComponent<AnimatorEvent>(), completed);
        go.SetActive(false);
        return animator;
    }

    /// <summary> Binds the animation-end event, as the scene's inspector would. </summary>
    static void Wire(AnimatorEvent animatorEvent, UnityAction action)
    {
        // m_Event is read by reflection as a non-public instance field. If the field were absent,
        // GetField would return null and the next line would throw. The listener is added to the
        // event instance the component already holds.
        FieldInfo field = typeof(AnimatorEvent).GetField("m_Event", BindingFlags.Instance | BindingFlags.NonPublic);
        ((UnityEvent)field.GetValue(animatorEvent)).AddListener(action);
    }

    /// <summary> A skill button: its Image, an "Image" child and a hidden "timer" with a "Text". </summary>
    static Image SkillButton(string name, Transform parent, UnityAction onClick)
    {
        // The button's own Image is returned. Its "Image" child and its "timer", which holds a
        // TelvelixImage and a "Text" label, start hidden.
        GameObject button = Btn(name, parent, onClick);
        Img("Image", button.transform);
        GameObject timer = UI("timer", button.transform, 60, 60);
        timer.AddComponent<TelvelixImage>();
        Label("Text", timer.transform);
        timer.SetActive(false);
        return button.GetComponent<Image>();
    }

    /// <summary> A model dialog with "titleBar/title", "content/contentText" and "buttons". </summary>
    static GameObject Dialog(string name, Transform parent, string title, string ok, string cancel)
    {
        // Children are created in a fixed order, titleBar, content and buttons, which Build relies
        // on when it indexes them. btnOK and btnCancel are each added only when their text is
        // non-null, in that order.
        GameObject dialog = UI(name, parent, 400, 300);
        dialog.SetActive(false);
        GameObject bar = UI("titleBar", dialog.transform, 400, 40, 0, 130);
        bar.AddComponent<Image>();
        Label("title", bar.transform).text = title;
        GameObject content = UI("content", dialog.transform, 400, 200);
        Label("contentText", content.transform);
        Img("contentImage", content.transform);
        GameObject buttons = UI("buttons", dialog.transform, 400, 40, 0, -130);
        buttons.AddComponent<TelvelixLayout>();
        if (ok != null) Label("Text", Btn("btnOK", buttons.transform, null).transform).text = ok;
        if (cancel != null) Label("Text", Btn("btnCancel", buttons.transform, null).transform).text = cancel;
        return dialog;
    }

    /// <summary> A shop dialog whose Content holds one row template carrying a card. </summary>
    static TDialog Shop<TDialog, TCard>(string name, Transform parent, out GameObject content) where TDialog : TelvelixDialog where TCard : ShopCard
    {
        // The dialog starts hidden. Its Close button calls the dialog's Close, and Content holds a
        // single "Card" row.
        GameObject dialog = UI(name, parent, Screen.width, Screen.height);
        dialog.SetActive(false);
        TDialog dlg = dialog.AddComponent<TDialog>();
        Btn("Close", dialog.transform, dlg.Close);
        content = UI("Content", dialog.transform, Screen.width, 300);
        TelvelixLayout layout = content.AddComponent<TelvelixLayout>();
        layout.Padding.left = layout.Padding.right = 10;
        layout.ChildSpacing = 20;
        GameObject row = UI("Card", content.transform, 200, 300);
        TCard card = row.AddComponent<TCard>();
        card.nameText = Label("Name", row.transform);
        card.buyButton = Btn("Buy", row.transform, null).GetComponent<Button>();
        card.buyText = Label("BuyText", row.transform);
        // Two fields point to one label, so whichever text is set last is the one shown.
        card.descText = card.buyText; // one label: a locked card shows e.g. "Knockout 0/10" where EQUIPPED shows
        card.watchAdsInfo = Label("Progress", row.transform);
        card.watchAdsSprite = Blank("watch ad");
        card.equipSprite = Blank("equip");
        card.infoLayout = UI("Info", row.transform, 200, 300);
        card.infoContent = UI("Panel", card.infoLayout.transform, 180, 200);
        card.infoTitleText = Label("Title", card.infoContent.transform);
        card.infoDescText = Label("Desc", card.infoContent.transform);
        card.infoLayout.SetActive(false);
        Btn("InfoButton", row.transform, () => card.ShowInfo(true));
        CharacterCard charCard = card as CharacterCard;
        // card is null here when TCard is SkillCard, so this part runs only for character cards.
        if (charCard)
        {
            charCard.BodyImage = Img("Body", row.transform);
            charCard.LeftHandImage = Img("LeftHand", row.transform);
            charCard.RightHandImage = Img("RightHand", row.transform);
            charCard.SkillImage_1 = Btn("Skill1", row.transform, () => charCard.OnSkillClick(1)).GetComponent<Image>();
            charCard.SkillImage_2 = Btn("Skill2", row.transform, () => charCard.OnSkillClick(2)).GetComponent<Image>();
        }
        SkillCard skillCard = card as SkillCard;
        if (skillCard) skillCard.skillImage = Img("Skill", row.transform);
        return dlg;
    }

    static GameObject UI(string name, Transform parent, float width, float height, float x = 0, float y = 0)
    {
        GameObject go = new GameObject(name);
        RectTransform rt = go.AddComponent<RectTransform>();
        rt.sizeDelta = new Vector2(width, height);
        if (parent) rt.SetParent(parent);
        // localPosition is set after parenting, so x and y are offsets from the parent, or world
        // positions for a root.
        rt.localPosition = new Vector3(x, y);
        return go;
    }

    static Image Img(string name, Transform parent, float x = 0, float y = 0)
    {
        return UI(name, parent, 30, 30, x, y).AddComponent<Image>();
    }

    static Text Label(string name, Transform parent, float x = 0, float y = 0)
    {
        return UI(name, parent, 160, 30, x, y).AddComponent<Text>();
    }

    static GameObject Btn(string name, Transform parent, UnityAction onClick)
    {
        // Every button has an Image on the same object, which SkillButton and the sound buttons
        // return.
        GameObject go = UI(name, parent, 80, 30);
        go.AddComponent<Image>();
        Button button = go.AddComponent<Button>();
        if (onClick != null) button.onClick.AddListener(onClick);
        return go;
    }

    static AudioSource Sound(string name, Transform parent)
    {
        // Sound objects get a plain Transform, not a RectTransform.
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent);
        return go.AddComponent<AudioSource>();
    }

    /// <summary> A blank placeholder sprite named after what it stands for. </summary>
    static Sprite Blank(string name)
    {
        // A 1x1 texture with a full rect and a centred pivot; each call creates a new texture and
        // sprite.
        Sprite sprite = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f));
        sprite.name = name;
        return sprite;
    }

    static CharacterInfo Char(int id, string name, BuyType buyType, int count, string description)
    {
        CharacterInfo c = new CharacterInfo { Id = id, Name = name, Description = description, BuyType = buyType, BuyRequestCount = count };
        c.Body = Blank(name + " body");
        // Both hands share one sprite, and every character gets the same HandPosition of (20, 10).
        c.HandLeft = c.HandRight = Blank(name + " hand");
        c.HandEffect = Blank(name + " punch");
        c.ArrowSprite = Blank(name + " arrow");
        c.SkillSprite = Blank(name + " attack");
        c.BigHandSkillSprite = Blank(name + " big hand");
        c.DoubleHandSkillSprite = Blank(name + " double hand");
        c.HeathSkillSprite = Blank(name + " heart");
        c.RunSkillSprite = Blank(name + " run");
        c.SpeedSkillSprite = Blank(name + " fast hands");
        c.InvisibilySkillSprite = Blank(name + " invisibility");
        c.HandPosition = new Vector2(20, 10);
        return c;
    }

    static SkillInfo Skill(int id, SkillType type, string name, BuyType buyType, int count, float value, float each, float duration, float reuse, string description)
    {
        return new SkillInfo
        {
            Id = id, Type = type, Name = name, BuyType = buyType, BuyRequestCount = count,
            Value = value, EachSecond = each, Duration = duration, ReuseAfterSecond = reuse, Description = description,
        };
    }
}
