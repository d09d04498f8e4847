/*
 * Shows one playable character in the character shop and lets the player equip it or pick its
 * skills. OnShow fills in the name, the body and hand sprites, the hand offsets and the skill
 * icons from the card's CharacterInfo. OnEquip writes that info into the main character and moves
 * the dialog's selection to this card. OnSkillClick opens ShopSkillDialog for one skill slot and
 * redraws the icons once that dialog closes.
 */
using UnityEngine;
using Telvelix;
using Telvelix.Extension;
using UnityEngine.UI;
using Networking = UnityEngine.Networking;
using System;

public class CharacterCard : ShopCard 
{
	public Image BodyImage;
	public Image LeftHandImage;
	public Image RightHandImage;
	[Space(5)]
	public Image SkillImage_1;
	public Image SkillImage_2;

	/// <summary>
	/// Typed view of the base dialog; it is null when the base holds a dialog of another type.
	/// </summary>
	public ShopCharacterDialog Dialog {
		get {
			return base.Dialog as ShopCharacterDialog;
		}
		private set {
			base.Dialog = value;
		}
	}

	public CharacterInfo ItemInfo {
		get {
			return base.ItemInfo as CharacterInfo;
		}
		private set {
			base.ItemInfo = value;
		}
	}

	protected override void onUpdate ()
	{
		base.onUpdate ();
	}

	/// <summary>
	/// Selection is derived rather than stored: it is true only while the main character's class id
	/// equals this card's id, so assigning a value does nothing.
	/// </summary>
	public override bool IsSelected {
		get {
			return ItemInfo != null && Game.Instance && Game.Instance.MainCharacter && ItemInfo.Id == Game.Instance.MainCharacter.characterClass.Id;
		}
		set {
		}
	}

	/// <summary>
	/// Returns false without touching any visuals when the info has no name.
	/// </summary>
	protected override bool OnShow ()
	{
		if(string.IsNullOrEmpty(ItemInfo.Name))
		{
			return false;
		}
		nameText.text = ItemInfo.Name;
		TelvelixComponent.SetSprite(BodyImage, ItemInfo.Body);
		TelvelixComponent.SetSprite(LeftHandImage, ItemInfo.HandLeft);
		TelvelixComponent.SetSprite(RightHandImage, ItemInfo.HandRight);
		LeftHandImage.rectTransform.localPosition = ItemInfo.HandLeftPositon;
		RightHandImage.rectTransform.localPosition = ItemInfo.HandRightPositon;
		showCharacterSkill();
		return base.OnShow ();
	}
	private void showCharacterSkill()
	{
		TelvelixComponent.SetSprite(SkillImage_1, ItemInfo.Skill_1_Sprite);
		TelvelixComponent.SetSprite(SkillImage_2, ItemInfo.Skill_2_Sprite);
	}

	protected override void OnEquip ()
	{
		Game.Instance.MainCharacter.characterClass = ItemInfo;
		if(Dialog)
		{
			if(Dialog.SelectedCard)
			{
				Dialog.SelectedCard.OnShow();
			}
			Dialog.SelectedCard = this;
		}
		OnShow();
	}
	public void OnSkillClick(int index)
	{
		if(ItemInfo.IsUnlocked && Game.Instance && Game.Instance.dlgShop_Skill)
		{
			// The handler removes itself, so only the card that opened the dialog refreshes when it
			// closes.
			Game.Instance.dlgShop_Skill.OnClosed += ShopSkillDialog_Closed;
			Game.Instance.dlgShop_Skill.Show(this, index);
		}
	}

	/// <summary>
	/// Removing the handler first keeps a later close of the same dialog from refreshing this card
	/// again.
	/// </summary>
	void ShopSkillDialog_Closed (object sender, EventArgs e)
	{
		Game.Instance.dlgShop_Skill.OnClosed -= ShopSkillDialog_Closed;
		showCharacterSkill();
	}
}
