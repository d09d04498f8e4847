/*
 * Skill picker for one slot of the character card that opened it. Show stores the card and the
 * slot, then opens. OnOpen builds the rows from SupportSkills, sized like the character shop, and
 * marks the skill now in that slot as SelectedCard. OnClose redraws the main character's class and
 * resumes only if opening paused a running game.
 */
using UnityEngine;
using Telvelix;
using Telvelix.Dialog;
using Telvelix.UI;
using Telvelix.Extension;

public class ShopSkillDialog : TelvelixDialog
{
	[SerializeField]
	public GameObject Content;

	public float ShopChildSpacing;
	public CharacterCard charCard{get;private set;}
	public int SkillIndex{get;private set;}
	public SkillCard SelectedCard{get;set;}
	/// <summary>
	/// Whether opening paused a running game, so that closing resumes it.
	/// </summary>
	bool resumeOnClose;

	protected override void OnCreate ()
	{
	}

	/// <summary>
	/// Sets charCard and SkillIndex before opening, because OnOpen reads both.
	/// </summary>
	public void Show(CharacterCard charCard, int skillIndex)
	{
		this.charCard = charCard;
		SkillIndex = skillIndex;
		Show();
	}

	protected override void OnOpen ()
	{
		if(!Game.Instance || !Content)
		{
			return;
		}
		// Read before calling Pause, so it records the state at the moment of opening.
		resumeOnClose = Game.Instance.State == TelvelixAppState.Running;
		Game.Instance.Pause();


		ShopCard rowPrefab = Content.transform.GetChild(0).GetComponent<ShopCard>();
		Vector2 rowPrefabSize = rowPrefab.GetComponent<RectTransform> ().sizeDelta;
		TelvelixLayout shop = Content.GetComponent<TelvelixLayout>();
		float contentSize = shop.Padding.left + shop.Padding.right;
		int contentChildCount = 0;
		for(int i = 0; i < Game.Instance.SupportSkills.Length; i++) 
		{
			// Reuses an existing row by index, or clones the first child once the rows run out.
			GameObject row = i < Content.transform.childCount? Content.transform.GetChild(i).gameObject: GameObject.Instantiate(rowPrefab.gameObject);
			SkillInfo si = Game.Instance.SupportSkills[i];
			SkillCard card = row.GetComponentInChildren<SkillCard>();
			card.Show(this, si);

			row.transform.SetParent(Content.transform);
			row.GetComponent<RectTransform> ().sizeDelta = rowPrefabSize;

			// Slot 1 reads Skill_1, any other index reads Skill_2; an empty slot selects nothing.
			SkillInfo cSkill = SkillIndex == 1? charCard.ItemInfo.Skill_1: charCard.ItemInfo.Skill_2;
			if(cSkill != null && si.Id == cSkill.Id )
			{
				SelectedCard = card;
			}
			contentChildCount += 1;
			contentSize += rowPrefabSize.x + shop.ChildSpacing;
		}

		// Leftover rows are destroyed; Unity defers Destroy, so the indices stay the same during
		// the loop.
		for(int i = contentChildCount; i < Content.transform.childCount; ++i) 
		{
			Destroy(Content.transform.GetChild(i).gameObject);
		}

		shop.rectTransform.sizeDelta = new Vector2(contentSize, Screen.height);
		shop.enabled = true;
		shop.RefreshLayout ();
	}


	protected override void OnClose ()
	{
		if(Game.Instance)
		{
			Game.Instance.MainCharacter.showCharacterClass();
			if(resumeOnClose)
			{
				Game.Instance.Resume();
			}
		}
	}
}
