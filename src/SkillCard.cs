/*
 * Shop card for a support skill inside a skill-slot dialog. The card counts as selected when the
 * dialog's current slot on the shown character holds this skill, and equipping puts the skill in
 * that slot. If the other slot held the same skill, that slot is given a different unlocked skill,
 * so an equip does not leave both slots matching.
 */
using Telvelix;
using System;
using UnityEngine;
using UnityEngine.UI;


public class SkillCard : ShopCard
{
    #region Fields

    [Space(5f)]
    public Image skillImage;

    #endregion

    public new ShopSkillDialog Dialog { get { return base.Dialog as ShopSkillDialog; } private set { base.Dialog = value; } }
    public new SkillInfo ItemInfo { get { return base.ItemInfo as SkillInfo; } private set { base.ItemInfo = value; } }


    public override bool IsSelected
    {
        get
        {
            if (ItemInfo == null || !Dialog || !Dialog.charCard) return false;

            // SkillIndex 1 selects slot 1; any other value means slot 2.
            var target = Dialog.SkillIndex == 1 ? Dialog.charCard.ItemInfo.Skill_1 : Dialog.charCard.ItemInfo.Skill_2;
            return target != null && ItemInfo!=null && target.Id == ItemInfo.Id;
        }
        set
        {
        }
    }

    protected override bool OnShow()
    {
        TelvelixComponent.SetSprite(skillImage, Dialog.charCard.ItemInfo.GetSkillSprite(ItemInfo.Type));

        return base.OnShow();
    }

    protected override void OnEquip()
    {
        if (ItemInfo == null || !Game.Instance) return;

        if (Dialog)
        {

            if (Dialog.SkillIndex == 1)
            {
                Dialog.charCard.ItemInfo.Skill_1 = ItemInfo;
                if (Dialog.charCard.ItemInfo.Skill_2 != null && Dialog.charCard.ItemInfo.Skill_2.Id == ItemInfo.Id)
                    Dialog.charCard.ItemInfo.Skill_2 = SkillInfo.GetSkillUnlocked(new[] { this.ItemInfo });
            }
            else
            {
                Dialog.charCard.ItemInfo.Skill_2 = ItemInfo;
                if (Dialog.charCard.ItemInfo.Skill_1 != null && Dialog.charCard.ItemInfo.Skill_1.Id == ItemInfo.Id)
                    Dialog.charCard.ItemInfo.Skill_1 = SkillInfo.GetSkillUnlocked(new[] { this.ItemInfo });
            }


            // The previously selected card is redrawn so it drops its EQUIPPED label, and then
            // this card takes its place as the selected card.
            if (Dialog.SelectedCard)
                Dialog.SelectedCard.OnShow();

            Dialog.SelectedCard = this;
        }


        OnShow();
    }

}
