/*
 * Shop items and the UI cards that show them. ShopInfo holds an item's id, name, description and
 * purchase rule, reads and writes JSON, and keeps unlock progress in prefs under "si_" plus the
 * name; an item is unlocked once that count reaches BuyRequestCount. CharacterInfo adds sprites,
 * hand placement and two equipped skill slots stored in prefs, while SkillInfo adds a skill kind,
 * numbers and a templated description. ShopCard binds a dialog and an item through Show, then
 * OnShow redraws the buy area for the equip, watch-ads or progress case. Watching a rewarded ad
 * adds one to the count and redraws the card.
 */
using Telvelix;
using Telvelix.Characters;
using Telvelix.Dialog;
using System;
using UnityEngine;
using UnityEngine.UI;

public abstract class ShopCard : TelvelixComponent
{
    #region Fields

    [Space(5f)]
    public Text nameText;
    public Button buyButton;
    public Text buyText;
    public Text descText;
    public Text watchAdsInfo;
    [Space(5f)]
    public Sprite watchAdsSprite;
    public Sprite equipSprite;
    [Space(10f)]
    public GameObject infoLayout;
    public GameObject infoContent;
    public Text infoTitleText;
    public Text infoDescText;

    #endregion

    #region members

    public TelvelixDialog Dialog { get; protected set; }
    public ShopInfo ItemInfo { get; protected set; }

    public abstract bool IsSelected { get; set; }

    /// <summary>
    /// Must be called before the card is used, because OnShow and the button handlers read the
    /// Dialog and ItemInfo set here.
    /// </summary>
    public bool Show(TelvelixDialog dlg,ShopInfo info)
    {
        this.Dialog = dlg;
        this.ItemInfo = info;

        return OnShow();
    }

    protected virtual bool OnShow()
    {
        SetText(nameText, ItemInfo.Name);

        // Clears earlier listeners so that redrawing after a reward or an equip does not stack
        // handlers on the button.
        if (buyButton) buyButton.onClick.RemoveAllListeners();

        // There are four layouts. Unlocked and selected shows the EQUIPPED label, and unlocked but
        // not selected shows an equip button. A locked Ads item shows a watch-ads button, and any
        // other locked type shows a progress text instead of a button.
        if (ItemInfo.IsUnlocked)
        {
            SetText(watchAdsInfo, string.Empty);

            if (IsSelected)
            {
                buyButton.gameObject.SetActive(false);
                buyText.gameObject.SetActive(true);
                buyText.text = "EQUIPPED";
            }
            else
            {
                buyButton.gameObject.SetActive(true);
                buyText.gameObject.SetActive(false);
                buyButton.onClick.AddListener(Equip);
                buyButton.GetComponent<Image>().sprite = equipSprite;
            }
        }
        else
        {
            // Progress is shown as current/required, for example 2/5.
            SetText(watchAdsInfo, ItemInfo.CurrentCount + "/" + ItemInfo.BuyRequestCount);

            if (ItemInfo.BuyType == BuyType.Ads)
            {
                buyButton.gameObject.SetActive(true);
                buyText.gameObject.SetActive(false);

                buyButton.onClick.AddListener(WatchAds);

                buyButton.GetComponent<Image>().sprite = watchAdsSprite;
            }
            else
            {
                buyButton.gameObject.SetActive(false);
                buyText.gameObject.SetActive(true);

                // The text is the buy-type enum name passed through ToWordWrap, followed by the
                // progress, for example the formatted Knockout name then 3/10.
                var name = Enum.GetName(typeof(BuyType), ItemInfo.BuyType);
                var text = TelvelixEncoding.ToWordWrap(name) + " " + ItemInfo.CurrentCount + "/" + ItemInfo.BuyRequestCount;
                SetText(descText, text);
            }
        }

        return true;
    }

    #endregion

    #region EquipButton

    /// <summary>
    /// Button handler that forwards to the subclass's OnEquip.
    /// </summary>
    public void Equip()
    {
        OnEquip();
    }

    protected abstract void OnEquip();

    #endregion

    #region WatchAdsButton

    /// <summary>
    /// Shows the loading dialog until the video closes or fails to load, which also ends this
    /// card's watch: its handlers are removed. The reward arrives separately through Rewareded.
    /// </summary>
    public void WatchAds()
    {
        SetActive(Game.Instance.dlgLoading, true);

        // Handlers are attached before Show, so an outcome raised during Show itself still reaches
        // them.
        TelvelixAds.Video.Closed += WatchGameOverAds_Closed;
        TelvelixAds.Video.LoadFailed += WatchGameOverAds_LoadFailed;
        TelvelixAds.Video.Rewareded += OnAdsVideoRewarded;

        TelvelixAds.Video.Show();
    }

    /// <summary>
    /// Counts one watched ad toward the unlock and redraws the card; once CurrentCount reaches
    /// BuyRequestCount, the card switches to the equip layout. It unsubscribes first so that only
    /// one reward counts for this watch.
    /// </summary>
    protected virtual void OnAdsVideoRewarded(object sender, EventArgs e)
    {
        TelvelixAds.Video.Log($"ShopCard.OnAdsVideoRewarded()");
        TelvelixAds.Video.Rewareded -= OnAdsVideoRewarded;

        // The CurrentCount setter writes the new value to prefs and saves at once.
        ItemInfo.CurrentCount += 1;
        OnShow();
    }

    /// <summary>
    /// Ends the watch by hiding the loading dialog and detaching all three handlers, including the
    /// reward handler in case no reward was delivered.
    /// </summary>
    void WatchGameOverAds_Closed(object sender, EventArgs args)
    {
        SetActive(Game.Instance.dlgLoading, false);
        TelvelixAds.Video.Closed -= WatchGameOverAds_Closed;
        TelvelixAds.Video.LoadFailed -= WatchGameOverAds_LoadFailed;
        TelvelixAds.Video.Rewareded -= OnAdsVideoRewarded;
    }

    /// <summary>
    /// A load failure goes through the close path, so the loading dialog is hidden on failure too.
    /// </summary>
    void WatchGameOverAds_LoadFailed(object sender, string msg)
    {
        WatchGameOverAds_Closed(sender, EventArgs.Empty);
    }

    #endregion

    #region InfoLayout

    public bool IsInfoShowing
    {
        get
        {
            // False when infoContent is not assigned.
            return infoContent && infoContent.activeInHierarchy;
        }
    }

    /// <summary>
    /// The title and description are refilled on both show and hide; for a SkillInfo, ToString
    /// gives the expanded template.
    /// </summary>
    public void ShowInfo(bool show)
    {
        SetActive(infoLayout, show);

        SetText(infoTitleText, ItemInfo.Name);
        SetText(infoDescText, ItemInfo.ToString());
    }


    protected override void onUpdate()
    {
        // While the info panel is visible, holding the primary mouse button outside its rect
        // closes the panel.
        if (IsInfoShowing && Input.GetMouseButton(0))
        {
            var contains = RectTransformUtility.RectangleContainsScreenPoint(infoContent.GetComponent<RectTransform>(), Input.mousePosition);
            if (!contains)
            {
                ShowInfo(false);
            }
        }
    }

    #endregion



}

/// <summary>
/// Serializable item data: fields set in the inspector plus JSON load and save; progress lives in
/// prefs, not in the JSON.
/// </summary>
[Serializable]
public class ShopInfo
{
    #region Fields

    [SerializeField]
    int m_Id;
    [SerializeField]
    string m_Name;
    [SerializeField, TextArea]
    string m_Description;

    [SerializeField, Space(5f)]
    BuyType m_BuyType;
    [SerializeField]
    int m_BuyRequestCount;
    [SerializeField]
    float m_BuyDelaySecond;

    #endregion

    #region members

    /// <summary>
    /// -1 marks the count as not yet read from prefs; the getter loads it lazily on first use.
    /// </summary>
    int m_CurrentCount = -1;

    #endregion

    #region accessors

    public ShopInfo() { }
    /// <summary>
    /// A null JSON object leaves the defaults; otherwise the virtual FromJSONObject runs, so a
    /// subclass override is the one applied.
    /// </summary>
    public ShopInfo(JSONObject jo)
    {
        if (jo == null) return;

        FromJSONObject(jo);
    }

    public virtual int Id { get { return m_Id; } set { m_Id = value; } }
    public virtual string Name { get { return m_Name; } set { m_Name = value; } }
    public virtual string Description { get { return m_Description; } set { m_Description = value; } }

    public virtual BuyType BuyType { get { return m_BuyType; } set { m_BuyType = value; } }
    public virtual int BuyRequestCount { get { return m_BuyRequestCount; } set { m_BuyRequestCount = value; } }
    public virtual float BuyDelaySecond { get { return m_BuyDelaySecond; } set { m_BuyDelaySecond = value; } }

    public bool IsUnlocked
    {
        get
        {
            // Unlocked once progress meets the requirement, for example 3 of 3; a requirement of 0
            // or less makes the item unlocked from the start.
            return CurrentCount >= BuyRequestCount;
        }
    }
    public int CurrentCount
    {
        get {
            // The prefs key is si_ plus Name, so items with the same name share progress, and
            // renaming an item starts its count again from 0.
            if (m_CurrentCount < 0) m_CurrentCount = TelvelixPrefs.Default.GetInt("si_" + Name, 0);

            return m_CurrentCount;
        }
        set
        {
            // Negative values and unchanged values are ignored; a real change is stored and saved
            // at once.
            if (m_CurrentCount != value&&value>=0)
            {
                m_CurrentCount = value;
                TelvelixPrefs.Default.SetInt("si_" + Name, value);
                TelvelixPrefs.Default.Save();
            }
        }
    }

    #endregion

    #region override

    public override string ToString()
    {
        return Description;
    }

    public virtual void FromJSONObject(JSONObject jo)
    {
        if (jo == null) return;

        // Each key falls back to the current value when absent, so partial JSON only overrides the
        // keys it contains.
        Id = jo.GetInt("id", Id);
        Name = jo.GetString("name", Name);

        var eName = jo.GetString("buy-type", Enum.GetName(typeof(BuyType), BuyType));
        // Enum.Parse throws if buy-type does not name a BuyType member.
        BuyType= (BuyType)Enum.Parse(typeof(BuyType), eName);

        BuyRequestCount = jo.GetInt("buy-count", BuyRequestCount);
        BuyDelaySecond = jo.GetFloat("buy-delay", BuyDelaySecond);
    }

    /// <summary>
    /// Writes into the given object, or a new one, and returns it, so subclasses can append their
    /// own keys.
    /// </summary>
    public virtual JSONObject ToJSONObject(JSONObject jo = null)
    {
        if (jo == null) jo = new JSONObject();

        jo.Put("id", Id);
        jo.Put("name", Name);
        jo.Put("buy-type", Enum.GetName(typeof(BuyType), BuyType));
        jo.Put("buy-count", BuyRequestCount);
        jo.Put("buy-delay", BuyDelaySecond);

        return jo;
    }

    #endregion

}

/// <summary>
/// Character shop item with sprites, hand layout, collider radius and two equipped skill slots.
/// </summary>
[Serializable]
public class CharacterInfo : ShopInfo
{
    #region Fields

    [Space(5f)]
    public Sprite Body;
    public Sprite HandLeft;
    public Sprite HandRight;
    public Sprite HandEffect;
    [Space(5f)]
    public Sprite ArrowSprite;
    public Sprite SkillSprite;

    public Vector2 HandPosition;

    [Space(5f), Inspector("Big", "Skill sprites")]
    public Sprite BigHandSkillSprite;
    [Inspector("Double", "Skill sprites")]
    public Sprite DoubleHandSkillSprite;
    [Inspector("Heath", "Skill sprites")]
    public Sprite HeathSkillSprite;
    [Inspector("Run", "Skill sprites")]
    public Sprite RunSkillSprite;
    [Inspector("Speed Skill", "Skill sprites")]
    public Sprite SpeedSkillSprite;
    [Inspector("Invisiblity", "Skill sprites")]
    public Sprite InvisibilySkillSprite;

    #endregion
    #region members

    [Space(5f)]
    public float ColliderRadius = 15f;

    public int InstanceCount { get; set; }

    public Sprite GetSkillSprite(SkillInfo skill)
    {
        return skill == null ? null : GetSkillSprite(skill.Type);
    }
    /// <summary>
    /// Maps a skill kind to this character's icon for it; Heart uses HeathSkillSprite and MoveSpeed
    /// uses RunSkillSprite, and any other value gives null.
    /// </summary>
    public Sprite GetSkillSprite(SkillType type)
    {
        switch (type)
        {
            case SkillType.BigHand:
                return BigHandSkillSprite;
            case SkillType.DoubleHand:
                return DoubleHandSkillSprite;
            case SkillType.Heart:
                return HeathSkillSprite;
            case SkillType.Invisibility:
                return InvisibilySkillSprite;
            case SkillType.MoveSpeed:
                return RunSkillSprite;
            case SkillType.SkillSpeed:
                return SpeedSkillSprite;
        }
        return null;
    }

    public Sprite Skill_1_Sprite
    {
        get
        {
            return Skill_1 == null ? null : GetSkillSprite(Skill_1.Type);
        }
    }
    public Sprite Skill_2_Sprite
    {
        get
        {
            return Skill_2 == null ? null : GetSkillSprite(Skill_2.Type);
        }
    }

    SkillInfo m_Skill_1;
    SkillInfo m_Skill_2;
    /// <summary>
    /// Resolved lazily: first the saved skill id for slot 1, else the first unlocked support skill.
    /// A non-null result is cached, and a null result is looked up again on the next read.
    /// </summary>
    public SkillInfo Skill_1
    {
        get
        {
            if (m_Skill_1 == null)
            {
                m_Skill_1 = SkillInfo.GetSkill(this, 1);
                if (m_Skill_1 == null)
                    m_Skill_1 = SkillInfo.GetSkillUnlocked(null);
            }

            return m_Skill_1;
        }
        set
        {
            // Assigning a new value stores the slot's skill id in prefs, or removes the key for
            // null.
            if (m_Skill_1 != value)
            {
                m_Skill_1 = value;
                SkillInfo.SetSkill(this, m_Skill_1, 1);
            }
        }
    }
    public SkillInfo Skill_2
    {
        get
        {
            if (m_Skill_2 == null)
            {
                m_Skill_2 = SkillInfo.GetSkill(this, 2);
                if (m_Skill_2 == null)
                    m_Skill_2 = SkillInfo.GetSkillUnlocked(new[] { this.Skill_1 });
            }

            return m_Skill_2;
        }
        set
        {
            if (m_Skill_2 != value)
            {
                m_Skill_2 = value;
                SkillInfo.SetSkill(this, m_Skill_2, 2);
            }
        }
    }



    public CharacterInfo() { }
    public CharacterInfo(JSONObject jo) : base(jo)
    {
    }

    /// <summary>
    /// The left hand mirrors HandPosition across the vertical axis: HandPosition (20, 5) gives left
    /// (-20, 5) and right (20, 5), both with z set to 0.
    /// </summary>
    public Vector3 HandLeftPositon
    {
        get { return new Vector3(-HandPosition.x, HandPosition.y); }
    }

    public Vector3 HandRightPositon
    {
        get { return new Vector3(HandPosition.x, HandPosition.y); }
    }

    #endregion

    #region methods

    /// <summary>
    /// Both hand images get HandEffect; ResetHandPos then hides each hand and sets its inner image
    /// to HandLeft.
    /// </summary>
    public void Show(Image _body, Image _handLeft, Image _handRight, Image _arrow)
    {
        TelvelixComponent.SetSprite(_body, Body);
        TelvelixComponent.SetSprite(_handLeft, HandEffect);
        TelvelixComponent.SetSprite(_handRight, HandEffect);
        TelvelixComponent.SetSprite(_arrow, ArrowSprite);

        ResetHandPos(_handLeft, true);
        ResetHandPos(_handRight, false);

    }

    /// <summary>
    /// Hides the hand and puts it at the rest position for its side; both sides use the HandLeft
    /// sprite on the image looked up under the name hand.
    /// </summary>
    public void ResetHandPos(Image hand,bool left)
    {
        if (hand)
        {
            hand.enabled = false;
            TelvelixComponent.SetSprite(TelvelixComponent.GetComponent<Image>(hand.gameObject, "hand", true), HandLeft);

            hand.rectTransform.localPosition = left ? HandLeftPositon : HandRightPositon;
        }
    }

    #endregion

    public override void FromJSONObject(JSONObject jo)
    {
        if (jo == null) return;

        // Each key falls back to the current value when it is absent.
        ColliderRadius = jo.GetFloat("collider", ColliderRadius);

        HandPosition.x = jo.GetFloat("hand-x", HandPosition.x);
        HandPosition.y = jo.GetFloat("hand-y", HandPosition.y);
    }

    public override JSONObject ToJSONObject(JSONObject jo = null)
    {
        jo = base.ToJSONObject(jo);

        jo.Put("collider", ColliderRadius);

        jo.Put("hand-x", HandPosition.x);
        jo.Put("hand-y", HandPosition.y);

        return jo;
    }
}

/// <summary>
/// Support skill shop item: a skill kind, its numbers and a description template.
/// </summary>
[Serializable]
public class SkillInfo : ShopInfo
{
    #region Fields

    [Space(10f)]
    public SkillType Type = SkillType.Heart;

    #endregion

    /// <summary>
    /// Numbers substituted into the description template by ToString.
    /// </summary>
    public float Value = 10f;
    public float EachSecond = 1f;
    public float Duration = 6f;

    public float ReuseAfterSecond = 0f;

    #region accessors

    public SkillInfo()
    {
        // A new skill starts with the default template; the JSON constructor takes the description
        // from JSON, falling back to the same default.
        Description = DEF_DESC_FORMAT;
    }
    public SkillInfo(JSONObject jo) : base(jo)
    {
    }

    public override string Description { get { return base.Description; } set { base.Description = value; } }

    #endregion

    #region override

    public override void FromJSONObject(JSONObject jo)
    {
        if (jo == null) return;

        var eName = jo.GetString("skill-type", Enum.GetName(typeof(SkillType), Type));
        this.Type = (SkillType)Enum.Parse(typeof(SkillType), eName);

        // Unlike the base keys, a missing value, each or duration becomes 0 rather than keeping
        // the current value.
        Value = jo.GetFloat("value", 0f);
        EachSecond = jo.GetFloat("each", 0f);
        Duration = jo.GetFloat("duration", 0f);
        Description = jo.GetString("description", DEF_DESC_FORMAT);
    }

    public override JSONObject ToJSONObject(JSONObject jo = null)
    {
        jo = base.ToJSONObject(jo);

        jo.Put("skill-type", Enum.GetName(typeof(SkillType), Type));
        jo.Put("value", Value);
        jo.Put("each", EachSecond);
        jo.Put("duration", Duration);
        jo.Put("description", Description);

        return jo;
    }

    /// <summary>
    /// Fills the template. With the defaults (Value 10, Heart, EachSecond 1, Duration 6), the
    /// default template reads: Recuperate 10 heart each 1 sec maintain in 6 sec.
    /// </summary>
    public override string ToString()
    {
        string desc = Description;
        desc = desc.Replace("#value", Value.ToString());
        desc = desc.Replace("#type", Enum.GetName(typeof(SkillType), Type).ToLower());
        desc = desc.Replace("#each", EachSecond.ToString());
        desc = desc.Replace("#duration", Duration.ToString());
        desc = desc.Replace("#reuse", ReuseAfterSecond.ToString());

        return desc;
    }

    /// <summary>
    /// Returns the first unlocked support skill, in SupportSkills order, whose id is not in skips;
    /// null entries in skips are ignored. The result is null when there is no game instance or no
    /// match.
    /// </summary>
    public static SkillInfo GetSkillUnlocked(SkillInfo[] skips)
    {
        if (Game.Instance)
        {
            for (var i = 0; i < Game.Instance.SupportSkills.Length; i++)
            {
                var skill = Game.Instance.SupportSkills[i];
                if (skill.IsUnlocked)
                {
                    var skip = false;
                    if (skips != null)
                    {
                        for (var j = 0; j < skips.Length; j++)
                        {
                            if (skips[j] != null && skips[j].Id == skill.Id)
                            {
                                skip = true;
                                break;
                            }
                        }
                    }

                    if (!skip) return skill;
                }
            }
        }

        return null;
    }

    #endregion

    #region static

    public static string DEF_DESC_FORMAT = "Recuperate #value #type each #each sec maintain in #duration sec";


    /// <summary>
    /// Reads the slot's saved id from the key Name-skill-index, where nothing saved reads as 0, and
    /// returns the support skill with that id, else def.
    /// </summary>
    public static SkillInfo GetSkill(CharacterInfo c, int index, SkillInfo def=null)
    {
        if (c == null) return def;

        var skillId = TelvelixPrefs.Default.GetInt(c.Name + "-skill-" + index, 0);
        if (Game.Instance)
        {
            for (var i = 0; i < Game.Instance.SupportSkills.Length; i++)
            {
                var s = Game.Instance.SupportSkills[i];
                if (s.Id == skillId) return s;
            }
        }

        return def;
    }

    /// <summary>
    /// Saves the slot key, or deletes it for null, then flushes prefs; returns false only when
    /// there is no character.
    /// </summary>
    public static bool SetSkill(CharacterInfo c, SkillInfo skill,int index)
    {
        if (c == null) return false;

        var key = c.Name + "-skill-" + index;
        if (skill!=null)
            TelvelixPrefs.Default.SetInt(key, skill.Id);
        else
            TelvelixPrefs.Default.Remove(key);

        TelvelixPrefs.Default.Save();

        return true;
    }

    #endregion
}
