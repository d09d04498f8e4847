/*
 * Character shop. Opening pauses the game, hides the home layout, plays the shop music and fills a
 * horizontal list with one CharacterCard per SupportCharacters entry. The card whose id matches
 * the main character's class becomes SelectedCard. Closing pauses again and brings back the home
 * layout and music.
 */
using UnityEngine;
using Telvelix;
using Telvelix.Dialog;
using Telvelix.UI;
using Telvelix.Extension;
using UnityEngine.UI;
using Networking = UnityEngine.Networking;

public class ShopCharacterDialog : TelvelixDialog
{
	[SerializeField]
	public GameObject Content;
	public ScrollRect scroll;
	public float ShopChildSpacing;
	public CharacterCard SelectedCard{get;set;}

	protected override void OnCreate ()
	{
	}

	protected override void OnOpen ()
	{
		if(!Game.Instance || !Content)
		{
			return;
		}
		Game.Instance.Pause();
		TelvelixComponent.SetActive(Game.Instance.homeLayout, false); 
		Game.Instance.BackgroundSound = Game.Instance.BkgShopSound;
		// The first child is the row template, so Content needs at least one child with a
		// ShopCard. The template itself becomes the first row.
		ShopCard rowPrefab = Content.transform.GetChild(0).GetComponent<ShopCard>();
		Vector2 rowPrefabSize = rowPrefab.GetComponent<RectTransform> ().sizeDelta;
		TelvelixLayout shop = Content.GetComponent<TelvelixLayout>();
		float contentSize = shop.Padding.left + shop.Padding.right;
		int contentChildCount = 0;
		for(int i = 0; i < Game.Instance.SupportCharacters.Length; i++) 
		{
			// Existing rows are reused by index. Once they run out, clones of the template are
			// parented, which raises childCount for the next pass.
			GameObject row = i < Content.transform.childCount? Content.transform.GetChild(i).gameObject: GameObject.Instantiate(rowPrefab.gameObject);
			row.transform.SetParent(Content.transform);
			row.GetComponent<RectTransform> ().sizeDelta = rowPrefabSize;
			CharacterInfo ci = Game.Instance.SupportCharacters[i];
			CharacterCard card = row.GetComponentInChildren<CharacterCard>();
			card.Show(this, ci);

			if(ci.Id == Game.Instance.MainCharacter.characterClass.Id )
			{
				SelectedCard = card;
			}
			contentChildCount += 1;
			// Width example: padding 10 and 10, three rows 200 wide with spacing 20 give 20 + 3 ×
			// 220 = 680.
			contentSize += rowPrefabSize.x + shop.ChildSpacing;
		}

		// Destroys rows left over from a longer earlier list. Unity defers Destroy to the end of
		// the frame, so childCount and the indices stay the same during this loop.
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
		Game.Instance.Pause ();
		Game.Instance.BackgroundSound = Game.Instance.BkgHomeSound;
		TelvelixComponent.SetActive(Game.Instance.homeLayout, true); 
	}
}
