using UnityEngine;

/// <summary>
/// Names are parsed from "buy-type" JSON and shown on cards, so renaming breaks saved data.
/// </summary>
public enum BuyType
{
    Ads,
    Combo,
    Kill,
    Knockout
}

/// <summary>
/// Names are parsed from "skill-type" JSON and lowercased into the #type placeholder.
/// </summary>
public enum SkillType
{
    BigHand,
    DoubleHand,
    Heart,
    Invisibility,
    SkillSpeed,
    MoveSpeed
}
