/*
 * Drives one fighter in the arena, either the local player (IsMainCharacter) or an AI. It picks a
 * character class for looks and skills, tracks level, experience and hearts, runs timed skills and
 * handles death and respawn. onStart sets up movement and names, then calls onAlive. onAlive
 * resets stats, refreshes hearts through onLevelChanged and initHeart, and starts heart
 * regeneration. onUpdate accumulates play time, redraws the heart bar, switches to Death when
 * hearts run out and levels up when experience is full. After a death, onKnockOutAnimatorCompleted
 * either shows game over or starts the respawn countdown. Coroutines run on the shared
 * Game.Instance rather than on this object.
 */
using Telvelix;
using Telvelix.Characters;
using Telvelix.UI;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Random = System.Random;
using Range = Telvelix.Range;
using Telvelix.Extension;

public class Character : TelvelixCharacter
{
    /// <summary>
    /// Animator hashes are computed once per type, so playback calls pass ints instead of hashing
    /// strings each time.
    /// </summary>
    public static int ANIM_WALK = Animator.StringToHash("Walk");
    public static int ANIM_IDLE = Animator.StringToHash("Idle");
    public static int ANIM_ATTACK = Animator.StringToHash("Attack");
    public static int ANIM_KNOCKOUT = Animator.StringToHash("Knockout");
    public static int ANIM_POW = Animator.StringToHash("Pow");

    /// <summary>
    /// AI characters take a random name from this list in onStart.
    /// </summary>
    static string[] PLAYER_NAMES = { "Alger", "Alva", "Alvar", "Amory", "Archibald", "Athelstan", "Aubrey", "Augustus", "Aylmer", "Baldric", "Barrett", "Bernard", "Cadell", "Cyrus", "Derek", "Devlin", "Dieter", "Duncan", "Egbert", "Emery", "Fergal", "Fergus", "Garrick", "Geoffrey", "Gideon" };
    /// <summary>
    /// Prefs key that holds the Id of the class the player chose.
    /// </summary>
    static string PREFS_CHARACTER_CLASS = "character";

    [Inspector("Animations")]
    public Animator PowAnimator;
    [Inspector("Animations")]
    public Animator KnockoutAnimator;
    [Inspector("Animations")]
    public Animator effectRunAnimator;


    [Inspector("Images")]
    public Image BodyImage;
    [Inspector("Images")]
    public Image LeftHandImage;
    [Inspector("Images")]
    public Image RightHandImage;
    [Inspector("Images")]
    public Image ArrowImage;
    [Inspector("Images")]
    public Image smileImage;
    [Inspector("Images")]
    public Text NameText;
    [Inspector("Images")]
    public TelvelixLayout HeartLayout;

    [Inspector("Sounds")]
    public AudioSource EatSound;
    [Inspector("Sounds")]
    public AudioSource LevelUpSound;
    [Inspector("Sounds")]
    public AudioSource DeathSound;

    Achievement m_Achievement;
    public int comboChecker
    {
        get;
        set;
    }
    /// <summary>
    /// Created lazily. The main character gets the prefs name "achievement", so its saved record
    /// loads at once and Flush persists it. Other characters get an empty name, so their records
    /// stay in memory only.
    /// </summary>
    public Achievement Achievement
    {
        get
        {
            if (m_Achievement == null)
            {
                m_Achievement = new Achievement(IsMainCharacter ? "achievement" : string.Empty);
            }
            return m_Achievement;
        }
    }
    /// <summary>
    /// Only the main character persists its record. Flush writes into prefs before Save, so the
    /// saved data includes the latest values.
    /// </summary>
    public void onAchievementChanged()
    {
        if (IsMainCharacter)
        {
            Achievement.Flush();
            Game.Instance.BestAchievement = Achievement;
            TelvelixPrefs.Default.Save();
        }
    }

    CharacterInfo m_CharacterClass;
    /// <summary>
    /// Resolved once, on first read. The main character uses a stored class Id when it is above 0,
    /// so a missing value (-1) or an Id of 0 falls back to an unlocked class. An AI takes a random
    /// index into SupportCharacters. Only this first resolution increments the class's
    /// InstanceCount and adds the character to the top list.
    /// </summary>
    public CharacterInfo characterClass
    {
        get
        {
            if (m_CharacterClass == null)
            {
                CharacterInfo[] cas = Game.Instance ? Game.Instance.SupportCharacters : new CharacterInfo[0];
                int casIdx = -1;
                if (IsMainCharacter)
                {
                    int userChoice = IsMainCharacter ? TelvelixPrefs.Default.GetInt(PREFS_CHARACTER_CLASS, -1) : -1;
                    if (userChoice > 0)
                    {
                        casIdx = Game.Instance.IndexOfCharacterClassById(userChoice);
                    }
                    else
                    {
                        casIdx = Game.Instance.IndexOfUnlockedCharacterClass();
                    }
                }
                else
                {
                    casIdx = new Random().Next(Game.Instance.SupportCharacters.Length);
                }
                m_CharacterClass = Game.Instance.SupportCharacters[casIdx];
                Game.Instance.SupportCharacters[casIdx].InstanceCount++;
                Game.AddTopList(this);
            }
            return m_CharacterClass;
        }
        // Null or unchanged values are ignored. A new class has its Id saved to prefs immediately
        // and is redrawn. InstanceCount is not touched here.
        set
        {
            if (m_CharacterClass != value && value != null)
            {
                m_CharacterClass = value;
                TelvelixPrefs.Default.SetInt(PREFS_CHARACTER_CLASS, m_CharacterClass.Id);
                TelvelixPrefs.Default.Save();
                showCharacterClass();
            }
        }
    }
    /// <summary>
    /// The hiding coroutine runs on Game.Instance, so it keeps going if this object is deactivated.
    /// Without a Game.Instance the smile stays visible.
    /// </summary>
    public void showSmile(Sprite s)
    {
        if (!smileImage)
        {
            return;
        }
        smileImage.sprite = s;
        smileImage.gameObject.SetActive(true);
        if (Game.Instance)
        {
            Game.Instance.StartCoroutine(hideSmileCoroutine());
        }
    }
    IEnumerator hideSmileCoroutine()
    {
        yield return new WaitForSeconds(5);
        smileImage.gameObject.SetActive(false);
    }
    static Sprite[] Smiles;
    /// <summary>
    /// Started only for non-main characters. It loops until the coroutine is stopped: it waits
    /// TelvelixMath.Random(30) seconds, shows a random smile for 5 seconds, then hides it. The
    /// sprites load once into the static Smiles array shared by every character.
    /// </summary>
    IEnumerator autoSmileCoroutine()
    {
        while (true)
        {
            yield return new WaitForSeconds(TelvelixMath.Random(30));
            if (Smiles == null)
            {
                Smiles = Resources.LoadAll<Sprite>("image/chat_smiles");
            }

            smileImage.sprite = Smiles[TelvelixMath.Random(Smiles.Length)];
            smileImage.gameObject.SetActive(true);
            yield return new WaitForSeconds(5);
            smileImage.gameObject.SetActive(false);
        }
    }

    public void showCharacterClass()
    {
        // Reading characterClass here triggers the lazy class selection if no class is set yet.
        m_CharacterClass = characterClass;
        if (m_CharacterClass == null)
        {
            return;
        }
        characterClass.Show(BodyImage, LeftHandImage, RightHandImage, ArrowImage);
        // The collider radius follows the class, so hit detection matches each class's body size.
        GetComponent<CircleCollider2D>().radius = m_CharacterClass.ColliderRadius;
        // Only the main character drives the HUD: the main skill icon, the avatar body and hands,
        // and skill buttons 1 and 2, each hidden when the class has no such skill.
        if (Game.Instance && IsMainCharacter)
        {
            Image image = Game.Instance.skillButton.gameObject.GetComponent<Image>("Image", true);
            image.SetSprite(m_CharacterClass.SkillSprite);

            bool hasSkill_1 = characterClass.Skill_1 != null;
            Game.Instance.skillButton_1.gameObject.SetActive(hasSkill_1);
            if (hasSkill_1)
            {
                image = Game.Instance.skillButton_1.gameObject.GetComponent<Image>("Image", true);
                image.SetSprite(characterClass.Skill_1_Sprite);
            }
            bool hasSkill_2 = characterClass.Skill_2 != null;
            Game.Instance.skillButton_2.gameObject.SetActive(hasSkill_2);
            if (hasSkill_2)
            {
                image = Game.Instance.skillButton_2.gameObject.GetComponent<Image>("Image", true);
                image.SetSprite(characterClass.Skill_2_Sprite);
            }
            Game.Instance.avatarBody.SetSprite(characterClass.Body);
            Game.Instance.avatarLeftHand.SetSprite(characterClass.HandLeft);
            Game.Instance.avatarRightHand.SetSprite(characterClass.HandRight);
            Game.Instance.avatarLeftHand.rectTransform.localPosition = characterClass.HandLeftPositon;
            Game.Instance.avatarRightHand.rectTransform.localPosition = characterClass.HandRightPositon;
        }
    }
    /// <summary>
    /// AI characters move at 100 and rotate at 100. The player moves at 120 with rotate speed 0.
    /// Other characters' death sounds play at 0.3 volume so the player's own events stand out.
    /// </summary>
    protected override void onStart()
    {
        base.onStart();
        UpdateMode = UpdateMode.UpdateFrame;
        telvelixTransform.OnMoving += OnMoving;
        telvelixTransform.OnRotating += OnRotating;
        telvelixTransform.MoveSpeed = IsAI ? 100 : 120;
        telvelixTransform.RotateSpeed = IsAI ? 100 : 0;

        DeathSound.SetVolume(IsMainCharacter ? 1 : 0.3f);
        if (IsMainCharacter)
        {
            PlayerName = Game.Instance.InputMainCharacterName.GetText(string.Empty);
        }
        else
        {
            PlayerName = PLAYER_NAMES[TelvelixMath.Random(PLAYER_NAMES.Length)];
            if (Game.Instance)
            {
                Game.Instance.StartCoroutine(autoSmileCoroutine());
            }
        }
        onAlive();
    }
    /// <summary>
    /// Spawning from onStart always performs a full reset.
    /// </summary>
    protected override void onAlive()
    {
        onAlive(true);
    }
    /// <summary>
    /// A full reset runs when reset is true or for any AI. The main character restarts at level 1,
    /// while an AI takes a random level, a random class and invented stats. Example at level 3:
    /// Knockout = 3 + Random(1, 30) and Death = 3 + Random(0, 15). Without a reset, only the hearts
    /// are refilled at the current level. onLevelChanged already calls initHeart, so both paths
    /// refill hearts.
    /// </summary>
    public void onAlive(bool reset)
    {
        State = TelvelixCharacterState.Walking;
        gameObject.SetActive(true);
        SetAlpha(1);
        if (reset || IsAI)
        {
            Level.Value = IsMainCharacter ? 1 : Level.RandomInt();
            Exp.Value = Exp.Out = 0;
            comboChecker = -1;
            Achievement.Reset();
            if (IsAI)
            {
                m_CharacterClass = Game.Instance.SupportCharacters[TelvelixMath.Random(Game.Instance.SupportCharacters.Length)];
                if (Level > 1)
                {
                    Achievement.Knockout = (int)Level + TelvelixMath.Random(1, 10 * (int)Level);
                    Achievement.Death = (int)Level + TelvelixMath.Random(0, 5 * (int)Level);
                }
            }
            onLevelChanged();
        }
        else
        {
            initHeart();
        }
        showCharacterClass();

        Game.AddTopList(this);
        NormalSkill normalSkill = Skills.PeekSkillReady() as NormalSkill;
        if (normalSkill)
        {
            normalSkill.currentHandImage.enabled = true;
        }
        // Heart regeneration starts on every revive. Its loop ends once the character is dead.
        Game.Instance.StartCoroutine(auto_heart_Coroutine());
        animation.Play(ANIM_WALK);
    }
    /// <summary>
    /// The main character shows a countdown using WaitForSecondsRealtime, which ignores
    /// Time.timeScale, so it keeps counting while game time is scaled or paused. Example:
    /// deathDelaySecond 3 shows 3, 2, 1, then hides. Other characters wait in scaled time. Both
    /// paths end with a full-reset revive.
    /// </summary>
    protected override IEnumerator OnAliveCoroutine()
    {
        if (IsMainCharacter && Game.Instance)
        {
            Game.Instance.timeCouterText.gameObject.SetActive(true);
            int resetSecond = deathDelaySecond;
            while (resetSecond > 0)
            {
                Game.Instance.timeCouterText.SetText(resetSecond.ToString());
                yield return new WaitForSecondsRealtime(1);
                resetSecond--;
            }
            Game.Instance.timeCouterText.gameObject.SetActive(false);
        }
        else
        {
            yield return new WaitForSeconds(deathDelaySecond);
        }
        onAlive(true);
    }
    void initHeart()
    {
        // Each heart icon is worth one normal-skill hit, and a character has Level+1 icons.
        // Example at level 2: 3 icons, and max hearts equal 3 × NORMAL_SKILL_DAMAGE.
        Heart.Value = Heart.Max = NormalSkill.NORMAL_SKILL_DAMAGE * (Level + 1);
        if (HeartLayout)
        {
            float heartCount = Level + 1;
            // The layout is hidden while it is resized to 16 px per icon (48 px at level 2). It is
            // shown and refreshed once its children are set. Children beyond the icon count are
            // hidden.
            HeartLayout.gameObject.SetActive(false);
            HeartLayout.rectTransform.sizeDelta = new Vector2(16 * heartCount, 5);
            for (int i = 0; i < HeartLayout.transform.childCount; i++)
            {
                Transform child = HeartLayout.transform.GetChild(i);
                if (i < heartCount)
                {
                    TelvelixImage img = child.GetComponent<TelvelixImage>();
                    img.gameObject.SetActive(true);
                    img.FillAmountX = 1;
                }
                else
                {
                    child.gameObject.SetActive(false);
                }
            }
            HeartLayout.gameObject.SetActive(true);
            HeartLayout.RefreshLayout();
        }
    }
    /// <summary>
    /// Called after every level change. The level-up sound plays only for the main character above
    /// level 1. The new experience range has max 10 + 5 × Level, so level 2 needs 20.
    /// </summary>
    public void onLevelChanged()
    {
        if (Level > 1 && IsMainCharacter && Game.Instance)
        {
            LevelUpSound.Play();
        }
        NameText.SetText("Lv" + Level + ". " + PlayerName);
        initHeart();
        Range exp = Exp;
        Exp = new Range("exp", string.Empty, 0, 0, 10 + 5 * Level);

        // The leftover Out of the previous experience range carries into the new one, so overflow
        // at level-up is not lost.
        if (exp)
        {
            Exp.Value = exp.Out;
        }

        // The body scales by 20% per level, so level 2 gives 1.4. The attack radius shrinks by
        // ScaleFactor per level. For an AI, the pursuit radius is twice the attack radius.
        float charScale = 1 + 0.2f * Level;
        GameObject go = this.GetChild("Character", true);
        if (go)
        {
            go.transform.localScale = new Vector3(charScale, charScale, charScale);
        }
        float roundOfAttack = 80 - Game.Instance.ScaleFactor * Level;
        if (ArrowImage)
        {
            ArrowImage.rectTransform.localPosition = new Vector3(0, roundOfAttack, 0);
        }
        if (IsAI)
        {
            AI.RoundOfAttack = roundOfAttack;
            AI.RoundOfPurse = roundOfAttack * 2;
        }
    }
    public float LastOtherAttackTime
    {
        get;
        set;
    }

    /// <summary>
    /// Seconds since LastOtherAttackTime, which is assigned outside this class. Regeneration is
    /// gated on this value.
    /// </summary>
    public float LastOtherAttackTimeDelta
    {
        get
        {
            return Time.realtimeSinceStartup - LastOtherAttackTime;
        }
    }
    float m_LastAttackTimeDelta;
    /// <summary>
    /// Once 5 seconds pass without an incoming attack, 1.5 heart is added every second.
    /// </summary>
    IEnumerator auto_heart_Coroutine()
    {
        while (!IsDeath)
        {
            if (LastOtherAttackTimeDelta >= 5)
            {
                Heart += 1.5f;
            }

            yield return new WaitForSeconds(1);
        }
    }
    /// <summary>
    /// m_LastAttackTimeDelta holds the realtime stamp of the last attack that reached Attacking, so
    /// this returns the seconds since then.
    /// </summary>
    public float LastAttackTimeDelta
    {
        get
        {
            return Time.realtimeSinceStartup - m_LastAttackTimeDelta;
        }
    }
    protected override void onAttack(TelvelixSkill skill, params TelvelixCharacter[] players)
    {
        // An AI attacks at most once per 2 seconds. The player is not throttled.
        if (IsAI && LastAttackTimeDelta < 2)
        {
            return;
        }
        base.onAttack(skill, players);
        // The stamp is recorded only when the base call actually entered Attacking.
        if (State == TelvelixCharacterState.Attacking)
        {
            animation.Stop();
            m_LastAttackTimeDelta = Time.realtimeSinceStartup;
        }
    }
    /// <summary>
    /// When a skill leaves Running, the next ready skill becomes the target and the character
    /// returns to Walking (AI) or Idle (player). While BuffSkillSpeed is above 0, another attack is
    /// chained at once.
    /// </summary>
    public override void onSkillStateChange(TelvelixSkill skill, TelvelixSkillState oldState, TelvelixSkillState newState, float deltaTime)
    {
        if (oldState == TelvelixSkillState.Running)
        {
            TargetSkill = Skills.PeekSkillReady();
            State = IsAI ? TelvelixCharacterState.Walking : TelvelixCharacterState.Idle;
            if (BuffSkillSpeed > 0)
            {
                Attack();
            }
        }

    }
    protected override void onIdle()
    {
        base.onIdle();
        animation.Play(ANIM_WALK);
    }
    protected override void onWalk()
    {
        base.onWalk();
        animation.Play(ANIM_WALK);
    }
    /// <summary>
    /// Each death adds one to the record and persists it. The knockout animator is shown here, and
    /// onKnockOutAnimatorCompleted hides it again. The main character uses the game-wide death
    /// sound.
    /// </summary>
    protected override void onDeath()
    {
        animation.Stop();
        TelvelixComponent.Play(IsMainCharacter && Game.Instance ? Game.Instance.MainDeathSound : DeathSound);
        m_CharacterClass.ResetHandPos(LeftHandImage, true);
        m_CharacterClass.ResetHandPos(RightHandImage, false);

        Achievement.Death++;
        onAchievementChanged();
        KnockoutAnimator.gameObject.SetActive(true);
        if (Game.Instance && IsMainCharacter)
        {
            // The game-over post carries the name, the level and JSON for the record, the class
            // and whichever skills are set. The first Post argument is 0 here and 10 on retries.
            TelvelixWebRequest wr = Game.Instance.WebServer.CreateRequestApi("gameover.php");
            wr.addParam("player-name", PlayerName);
            wr.addParam("level", Level.Value.ToString());
            wr.addParam("achievement", Achievement.ToJSONObject().ToString());
            wr.addParam("character", characterClass.ToJSONObject().ToString());
            if (characterClass.Skill_1 != null)
            {
                wr.addParam("skill_1", characterClass.Skill_1.ToJSONObject().ToString());
            }
            if (characterClass.Skill_2 != null)
            {
                wr.addParam("skill_2", characterClass.Skill_2.ToJSONObject().ToString());
            }
            wr.Post(0, GameOverPostCallback);
        }
    }
    private void GameOverPostCallback(TelvelixWebRequest wr, UnityWebRequest response)
    {
        // It re-posts on every error except 404, with no retry cap.
        if (response.isError && response.responseCode != 404)
        {
            wr.Post(10, GameOverPostCallback);
        }
    }
    /// <summary>
    /// Fades the body, both hand images and the "hand" child image inside each hand.
    /// </summary>
    void SetAlpha(float a)
    {
        BodyImage.SetAlpha(a);
        LeftHandImage.SetAlpha(a);
        RightHandImage.SetAlpha(a);
        LeftHandImage.gameObject.GetComponent<Image>("hand", true).SetAlpha(a);
        RightHandImage.gameObject.GetComponent<Image>("hand", true).SetAlpha(a);
    }
    /// <summary>
    /// Starts at 0, so no ad can show until 120 seconds after app start.
    /// </summary>
    float LastFullScreenAdsShowTime;
    public bool ShowFullScreenAds()
    {

        // Full-screen ads show at most once every 120 seconds. If no ad is loaded yet a loading
        // dialog covers the wait and the first load event closes it and unsubscribes both.
        if ((Time.realtimeSinceStartup - LastFullScreenAdsShowTime) > 120)
        {
            if (!TelvelixAds.FullScreen.IsLoaded)
            {
                TelvelixAds.FullScreen.Loaded += OnFullScreen_Loaded;
                TelvelixAds.FullScreen.LoadFailed += OnFullScreen_LoadFailed;
                Game.Instance.dlgLoading.SetActive(true);
            }
            TelvelixAds.FullScreen.Show();
            LastFullScreenAdsShowTime = Time.realtimeSinceStartup;
            return true;
        }
        return false;
    }
    void OnFullScreen_Loaded(System.Object sender, EventArgs e)
    {
        Game.Instance.dlgLoading.SetActive(false);
        TelvelixAds.FullScreen.Loaded -= OnFullScreen_Loaded;
        TelvelixAds.FullScreen.LoadFailed -= OnFullScreen_LoadFailed;
    }
    /// <summary>
    /// A failed load closes the dialog and unsubscribes just as a successful load does.
    /// </summary>
    void OnFullScreen_LoadFailed(System.Object sender, string e)
    {
        OnFullScreen_Loaded(sender, EventArgs.Empty);
    }
    /// <summary>
    /// The main character stays visible at 0.2 alpha, while others are deactivated. The main
    /// character at level 1 or above gets the game-over dialog, an ad attempt and a preloaded
    /// video. Below level 1, it pauses when an ad shows and otherwise respawns. Other characters
    /// always respawn.
    /// </summary>
    public void onKnockOutAnimatorCompleted()
    {
        KnockoutAnimator.Stop();
        KnockoutAnimator.gameObject.SetActive(false);
        if (IsMainCharacter)
        {
            SetAlpha(0.2f);
        }
        else
        {
            gameObject.SetActive(false);
        }
        m_CharacterClass.ResetHandPos(LeftHandImage, true);
        m_CharacterClass.ResetHandPos(RightHandImage, false);
        if (Game.Instance)
        {
            if (IsMainCharacter)
            {
                if (Level >= 1)
                {
                    Game.Instance.dlgGameOver.Show();
                    ShowFullScreenAds();
                    TelvelixAds.Video.Load(false);
                }
                else
                {
                    if (ShowFullScreenAds())
                    {
                        Game.Instance.Pause();
                    }
                    else
                    {
                        StartAliveCouroutine();
                    }
                }
            }
            else
            {
                StartAliveCouroutine();
            }
        }
    }
    public void onPowAnimatorCompleted()
    {
        PowAnimator.gameObject.SetActive(false);
    }
    public void StartAliveCouroutine()
    {
        if (!Game.Instance)
        {
            return;
        }

        // The coroutine runs on Game.Instance because a character may be deactivated by then, and
        // Unity cannot run coroutines on an inactive object.
        Game.Instance.StartCoroutine(OnAliveCoroutine());
    }
    protected override void onUpdate()
    {
        base.onUpdate();
        // The player drops from Walking to Idle after 1 second in that state.
        if (IsMainCharacter && State == TelvelixCharacterState.Walking && (Time.time - LastStateChangeTime) > 1)
        {
            State = TelvelixCharacterState.Idle;
        }
        // Play time counts only while the character is alive and the app is running.
        if (State != TelvelixCharacterState.Death && Game.Instance.State == TelvelixAppState.Running)
        {
            Achievement.GameTime += Time.deltaTime;
        }
        updateHearBar();
        // The death check returns first, so a character cannot level up in the frame its hearts
        // run out. At most one level is gained per frame.
        if (Heart <= 0 && State != TelvelixCharacterState.Death)
        {
            State = TelvelixCharacterState.Death;
            return;
        }
        if (Exp.IsMax)
        {
            Level++;
            onLevelChanged();
            return;
        }
    }
    void updateHearBar()
    {
        if (!HeartLayout)
        {
            return;
        }
        // Example at level 2 with 3 icons: childMax is 1/3. A FillAmount of 0.5 gives childIdx 1,
        // filled (0.5 − 0.333)/0.333 = 0.5. Icon 2 is cleared and icon 0 is left as it was.
        float heartCount = Level + 1;
        float childMax = 1 / heartCount;
        float value = Heart.FillAmount;
        int childIdx = (int)(value / childMax);
        TelvelixImage img = HeartLayout.transform.GetChild(childIdx).GetComponent<TelvelixImage>();
        img.FillAmountX = (value - childIdx * childMax) / childMax;
        for (int i = childIdx + 1; i < heartCount; i++)
        {
            img = HeartLayout.transform.GetChild(i).GetComponent<TelvelixImage>();
            img.FillAmountX = 0;
        }
    }
    public bool IsDoubleHand
    {
        get;
        set;
    }
    public int BuffSkillSpeed
    {
        get;
        set;
    }
    /// <summary>
    /// Index 1 selects Skill_1, and any other index selects Skill_2. The main character also starts
    /// the button cooldown. DoubleHand, Heart and SkillSpeed apply at once here, and other types go
    /// to the timed skill_Coroutine.
    /// </summary>
    public void StartSkillCoroutine(int index)
    {
        if (IsMainCharacter)
        {
            Game.Instance.StartCoroutine(skillClock_Coroutine(index));
        }
        SkillInfo skill = index == 1 ? characterClass.Skill_1 : characterClass.Skill_2;
        switch (skill.Type)
        {
            case SkillType.DoubleHand:
                IsDoubleHand = true;
                Attack();
                break;
            case SkillType.Heart:
                // After healing, every icon is redrawn from the fill amount. Example with 3 icons
                // at FillAmount 0.5: icon 0 is full, icon 1 is half and icon 2 is empty.
                Heart += skill.Value;
                float heartCount = Level + 1;
                float childMax = 1 / heartCount;
                float value = Heart.FillAmount;
                for (int i = 0; i < heartCount; i++)
                {
                    TelvelixImage img = HeartLayout.transform.GetChild(i).GetComponent<TelvelixImage>();
                    if (value >= childMax)
                    {
                        value -= childMax;
                        img.FillAmountX = 1;
                    }
                    else if (value > 0)
                    {
                        img.FillAmountX = value / childMax;
                    }
                    else
                    {
                        img.FillAmountX = 0;
                    }
                }
                break;
            case SkillType.SkillSpeed:
                // Sets five buffed follow-up attacks for onSkillStateChange to chain, and triples
                // SkillSpeed. Nothing in this branch restores SkillSpeed.
                BuffSkillSpeed = 5;
                SkillSpeed *= 3;
                Attack();
                break;
            default:
                Game.Instance.StartCoroutine(skill_Coroutine(index));
                break;
        }
    }
    /// <summary>
    /// The button is dimmed and disabled while a radial timer drains from 1 to 0 over
    /// ReuseAfterSecond + Duration, for example 8 + 2 = 10 seconds. The icon and button are then
    /// restored.
    /// </summary>
    IEnumerator skillClock_Coroutine(int index)
    {
        SkillInfo skill = index == 1 ? characterClass.Skill_1 : characterClass.Skill_2;
        Image buttonImage = index == 1 ? Game.Instance.skillButton_1 : Game.Instance.skillButton_2;

        TelvelixImage timerImage = buttonImage.gameObject.GetChild("timer", true).GetComponent<TelvelixImage>();
        Text timerText = timerImage.gameObject.GetChild("Text", true).GetComponent<Text>();

        Image skillImage = buttonImage.gameObject.GetChild("Image", true).GetComponent<Image>();
        skillImage.SetAlpha(30);

        buttonImage.GetComponent<Button>().SetActive(false);
        timerImage.gameObject.SetActive(true);

        float total = skill.ReuseAfterSecond + skill.Duration, second = total;

        while (second > 0)
        {
            timerImage.RadialFillAmount = second / total;
            timerText.text = string.Empty;
            yield return new WaitForEndOfFrame();
           second -= Time.deltaTime;
        }
        skillImage.SetAlpha(255);
        buttonImage.GetComponent<Button>().SetActive(true);
        timerImage.gameObject.SetActive(false);
    }
    /// <summary>
    /// Each timed effect is applied, held for Duration, then undone. MoveSpeed and SkillSpeed are
    /// multiplied and later divided by Value, so Value must not be 0. Heart ticks
    /// Duration/EachSecond times: 5 seconds at 1 per second gives 5 ticks. An EachSecond of 0 or
    /// less gives a single tick.
    /// </summary>
    IEnumerator skill_Coroutine(int index)
    {
        SkillInfo skill = index == 1 ? characterClass.Skill_1 : characterClass.Skill_2;
        switch (skill.Type)
        {
            case SkillType.BigHand:
                LeftHandImage.rectTransform.localScale = new Vector3(skill.Value, skill.Value, skill.Value);
                RightHandImage.rectTransform.localScale = new Vector3(skill.Value, skill.Value, skill.Value);
                if (skill.Duration > 0)
                {
                    yield return new WaitForSeconds(skill.Duration);
                }
                LeftHandImage.rectTransform.localScale = Vector3.one;
                RightHandImage.rectTransform.localScale = Vector3.one;
                break;
            case SkillType.DoubleHand:
                IsDoubleHand = true;
                Attack();
                yield return new WaitForSeconds(skill.Duration);
                IsDoubleHand = false;
                break;
            case SkillType.Heart:
                float addHert_s = skill.EachSecond;
                if (addHert_s <= 0)
                {
                    addHert_s = skill.Duration;
                }
                for (int i = 0; i < skill.Duration / addHert_s; i++)
                {
                    Heart += skill.Value;
                    yield return new WaitForSeconds(addHert_s);
                }
                break;
            case SkillType.Invisibility:
                // While invisible, the character cannot be attacked and is drawn at 0.4 alpha.
                CanOtherPlayerAttack = false;
                SetAlpha(0.4f);
                if (skill.Duration > 0)
                {
                    yield return new WaitForSeconds(skill.Duration);
                }
                SetAlpha(1);
                CanOtherPlayerAttack = true;
                break;
            case SkillType.MoveSpeed:
                effectRunAnimator.gameObject.SetActive(true);
                telvelixTransform.MoveSpeed *= skill.Value;
                if (skill.Duration > 0)
                {
                    yield return new WaitForSeconds(skill.Duration);
                }
                effectRunAnimator.gameObject.SetActive(false);
                telvelixTransform.MoveSpeed /= skill.Value;
                break;
            case SkillType.SkillSpeed:
                SkillSpeed *= skill.Value;
                if (skill.Duration > 0)
                {
                    yield return new WaitForSeconds(skill.Duration);
                }
                SkillSpeed /= skill.Value;
                break;
        }
    }
    public void startWalk()
    {
    }

    IEnumerator walk_Coroutine()
    {
        Vector3 v = characterClass.HandLeftPositon;
        LeftHandImage.gameObject.transform.localPosition = v;
        Vector2 vl = v;

        v = characterClass.HandRightPositon;
        RightHandImage.gameObject.transform.localPosition = v;
        Vector2 vr = v;
        float fps = 1.0f / 60.0f;

        Vector3 delta = new Vector3(3, 3);
        int state = 0;
        Vector3 start= Vector3.zero, end= -delta;
        float time = 0;
        while (State == TelvelixCharacterState.Walking || State == TelvelixCharacterState.Idle)
        {
            time += fps;
            if (time>=0.5)
            {
                time -= 0.5f;
                state++;
                if (state>3)
                {
                    state = 0;
                }
                switch (state)
                {
                    case 0:
                        start = Vector3.zero;
                        end = -delta;
                        break;
                    case 1:
                        start = -delta;
                        end = Vector3.zero;
                        break;
                    case 2:
                        start = Vector3.zero;
                        end = new Vector3(delta.x,-delta.y);
                        break;
                    case 3:
                        start = new Vector3(delta.x, -delta.y);
                        end = Vector3.zero;
                        break;
                }
            }
            Vector3 p = Vector3.Lerp(start, end, time / 0.5f);
            LeftHandImage.gameObject.transform.localPosition = characterClass.HandLeftPositon+p;
            RightHandImage.gameObject.transform.localPosition = characterClass.HandRightPositon + p;
            yield return new WaitForSeconds(fps);
        }
    }
}
