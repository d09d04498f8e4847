/*
 * Runs the app: it switches between the home screen and the play screen, keeps the live
 * leaderboard, and stores the player's name and best results in prefs. Server settings are merged
 * by id into the SupportCharacters and SupportSkills catalogs. AddTopList keeps the shared ranking
 * sorted, and onUpdate redraws that ranking, the experience bar and the score each frame while the
 * game is running. OnPause and OnResume swap layouts, background music and the main character's
 * visibility. Dialogs reach this object through the static Instance.
 */
using UnityEngine;
using Telvelix;
using Telvelix.Dialog;
using UnityEngine.UI;
using Telvelix.Extension;
using System.Collections.Generic;
using Networking = UnityEngine.Networking;
using GoogleMobileAds.Api;
using Telvelix.UI;

public class Game : TelvelixGame {
	[Inspector("Images")][SerializeField]
	public Sprite soundOffSprite;
	[Inspector("Images")][SerializeField]
	public Sprite soundOnSprite;
	
	[Inspector("Home")][SerializeField]
	public GameObject homeLayout;
	[Inspector("Home")][SerializeField]
	public InputField InputMainCharacterName;
	[Inspector("Home")][SerializeField]
	public Image homeSoundButton;
	[Inspector("Home")][Space(10)][SerializeField]
	public Image avatarBody;
	[Inspector("Home")][SerializeField]
	public Image avatarLeftHand;
	[Inspector("Home")][SerializeField]
	public Image avatarRightHand;

	[Inspector("Play Scene")][SerializeField]
	public GameObject actionLayout;
	[Inspector("Play Scene")][SerializeField]
	public Text ExpBarText;
	[Inspector("Play Scene")][SerializeField]
	public TelvelixImage ExpBarImage;
	[Inspector("Play Scene")][SerializeField]
	public Image playSoundButton;
	[Inspector("Play Scene")][SerializeField]
	public Text topList_Names;
	[Inspector("Play Scene")][SerializeField]
	public Text topList_Score;
	[Inspector("Play Scene")][SerializeField]
	public Text playScore;
	[Inspector("Play Scene")][Space(5)][SerializeField]
	public Text timeCouterText;

	[Inspector("Play Scene")][SerializeField]
	public Text comboText;
	[Inspector("Play Scene")][SerializeField]
	public Animator comboAnimator;

	[Inspector("Learderboard")][SerializeField]
	public Text rsKnockOutText;
	[Inspector("Learderboard")][SerializeField]
	public Text rsKillDeathText;
	[Inspector("Learderboard")][SerializeField]
	public Text rsGameTimeText;
	[Inspector("Learderboard")][SerializeField]
	public Text rsComboText;

	[Inspector("Learderboard")][Space(5)][SerializeField]
	public Text bestKnockOutText;
	[Inspector("Learderboard")][SerializeField]
	public Text bestKillDeathText;
	[Inspector("Learderboard")][SerializeField]
	public Text bestGameTimeText;
	[Inspector("Learderboard")][SerializeField]
	public Text bestComboText;

	[Inspector("Play Scene")][Space(5)][SerializeField]
	public Image skillButton;
	[Inspector("Play Scene")][SerializeField]
	public Image skillButton_1;
	[Inspector("Play Scene")][SerializeField]
	public Image skillButton_2;

	[Inspector("Sounds")][SerializeField]
	public AudioSource BkgHomeSound;
	[Inspector("Sounds")][SerializeField]
	public AudioSource BkgPlayingSound;
	[Inspector("Sounds")][SerializeField]
	public AudioSource BkgShopSound;
	[Inspector("Sounds")][SerializeField]
	public AudioSource ClickSound;
	[Inspector("Sounds")]
	public AudioSource MainDeathSound;

	[Inspector("Dialogs")][SerializeField]
	public ShopCharacterDialog dlgShop_Char;
	[Inspector("Dialogs")][SerializeField]
	public ShopSkillDialog dlgShop_Skill;
	[Inspector("Dialogs")][SerializeField]
	public GameOverDialog dlgGameOver;
	[Inspector("Dialogs")][SerializeField]
	public Telvelix.Dialog.ModelDialog dlgSmile;
	[SerializeField]
	public GoogleAnalyticsAndroidV4 analytics;
	/// <summary>
	/// Catalogs that the settings merge, the shop dialogs and the id lookups all index into; each
	/// lookup returns the first entry with a matching id.
	/// </summary>
	public CharacterInfo[] SupportCharacters;
	public SkillInfo[] SupportSkills;
	public Text log;

	public static Game Instance
	{
		get{ return TelvelixApp.Instance as Game;}
	}

	private Achievement m_BestAchievement;

	/// <summary>
	/// Each JSON entry updates the catalog item with the same id. An entry without "id" is looked
	/// up as id 0, and an id that matches nothing gives -1 and is skipped, so settings can change
	/// existing items but cannot add new ones.
	/// </summary>
	protected override void OnAppSettingLoaded (TelvelixWebRequest rb, Networking.UnityWebRequest wr)
	{
		base.OnAppSettingLoaded (rb, wr);
		JSONArray Characters = AppSetting.GetJSONArray("characters", new JSONArray());	
		for(int i = 0; i < Characters.Count; ++i)
		{
			JSONObject cJson = Characters.GetJSONObject(i, new JSONObject());
			int cCharIndex = IndexOfCharacterClassById(cJson.GetInt("id", 0));
			if(cCharIndex >= 0 && cCharIndex < SupportCharacters.Length)
			{
				SupportCharacters[cCharIndex].FromJSONObject(cJson);
			}
		}
		JSONArray Skills = AppSetting.GetJSONArray("skills", new JSONArray());	
		for(int i = 0; i < Skills.Count; ++i)
		{
			JSONObject cJson = Skills.GetJSONObject(i, new JSONObject());
			int cSkill = IndexOfSkillById(cJson.GetInt("id", 0));
			if(cSkill >= 0 && cSkill < SupportSkills.Length)
			{
				SupportSkills[cSkill].FromJSONObject(cJson);
			}
		}
	}

	/// <summary>
	/// Static, so one ranking is shared by every Game instance; AddTopList keeps it ordered best
	/// first.
	/// </summary>
	public static readonly List<Character> topListCharacter = new List<Character>();
	/// <summary>
	/// Drops any earlier entry for c, then inserts c before the first entry it beats: more
	/// knockouts, or equal knockouts with no more deaths. Example: entries with 5 knockouts and
	/// with 3 knockouts and 2 deaths; a c with 3 knockouts and 1 death goes in at index 1. If c
	/// beats no one, it is appended.
	/// </summary>
	public static void AddTopList(Character c)
	{
		for(int i = 0; i < topListCharacter.Count; ++i)
		{
			if(topListCharacter[i] == c)
			{
				topListCharacter.RemoveAt(i);
				break;
			}
		}
		for(int i = 0; i < topListCharacter.Count; ++i)
		{
			Character tmpChar = topListCharacter[i];
			if(c.Achievement.Knockout > tmpChar.Achievement.Knockout || (c.Achievement.Knockout == tmpChar.Achievement.Knockout && c.Achievement.Death <= tmpChar.Achievement.Death))
			{
				topListCharacter.Insert(i, c);
				return;
			}
		}
		topListCharacter.Add(c);
	}
	private void showPlayTopList()
	{
		if(!Application.isPlaying)
		{
			return;
		}

		string nameText = string.Empty;
		string knockoutText = string.Empty;
		int nameLength = 10;
		int topListCount = 5;
		bool incuded = false;
		// The limit is read again on each pass: four rows are shown unless the main character
		// appears among them, which raises the limit to five. Example: main at rank 2 shows ranks
		// 1 to 5; main at rank 8 shows ranks 1 to 4, then a highlighted rank 8.
		for(int i = 0; i < (incuded? topListCount: topListCount - 1) && i < topListCharacter.Count; ++i)
		{
			Character cHighest = topListCharacter[i];
			string cPlayerName = !string.IsNullOrEmpty(cHighest.PlayerName)? cHighest.PlayerName: cHighest.characterClass.Name;
			// A name longer than 10 characters keeps its first 9 plus "...", so a 12-character
			// name shows as 9 letters and the dots.
			if(cPlayerName.Length > nameLength)
			{
				cPlayerName = cPlayerName.Substring(0, nameLength - 1) + "...";
			}
			if(cHighest == MainCharacter)
			{
				incuded = true;
				// A leading space pads ranks below 10 so that they line up with two-digit ranks.
				nameText += (string) RichText.From((i + 1 >= 10? string.Empty : " ") + (i + 1) + ". " + cPlayerName).Bold().Color(Color.green);
				nameText += "\r\n";

				knockoutText += (string) RichText.From("" + cHighest.Achievement.Knockout).Bold().Color(Color.green);
				knockoutText += "\r\n";
			}
			else
			{
				nameText += (i + 1) + ". " + cPlayerName + "\r\n";
				knockoutText += cHighest.Achievement.Knockout + "\r\n";
			}

		}
		if(!incuded)
		{
			// The search starts at index 4 (rank 5), the first row not already printed, and stops
			// at the main character.
			for(int i = topListCount - 1; i < topListCharacter.Count; ++i)
			{
				Character cHighest = topListCharacter[i];
				if(cHighest == MainCharacter)
				{
					string cPlayerName = cHighest.PlayerName.Length > nameLength? cHighest.PlayerName.Substring(0, nameLength - 1) + "...": cHighest.PlayerName;
					nameText += (string) RichText.From((i + 1 >= 10? string.Empty : " ") + (i + 1) + ". " + cPlayerName).Bold().Color(Color.green);
					nameText += "\r\n";

					knockoutText += (string) RichText.From("" + cHighest.Achievement.Knockout).Bold().Color(Color.green);
					knockoutText += "\r\n";
					break;
				}
			}
		}

		TelvelixComponent.SetText(topList_Names, nameText);
		TelvelixComponent.SetText(topList_Score, knockoutText);
	}
		


	public Character MainCharacter
	{
		get
		{
			return base.MainCharacter as Character;
		}
	}
	public int IndexOfCharacterClassById(int id)
	{
		for(int i = 0; i < SupportCharacters.Length; ++i)
		{
			if(SupportCharacters[i].Id == id)
			{
				return i;
			}
		}
		return -1;
	}
	public int IndexOfUnlockedCharacterClass()
	{
		for(int i = 0; i < SupportCharacters.Length; ++i)
		{
			if(SupportCharacters[i].IsUnlocked)
			{
				return i;
			}
		}
		return -1;
	}
	public int IndexOfSkillById(int id)
	{
		for(int i = 0; i < SupportSkills.Length; ++i)
		{
			if(SupportSkills[i].Id == id)
			{
				return i;
			}
		}
		return -1;
	}
	/// <summary>
	/// Loaded lazily from prefs on first read. Assigning combines the stored value with the new one
	/// through Achievement.Max, sets the prefs key again and flushes.
	/// </summary>
	public Achievement BestAchievement
	{
		get
		{
			if(m_BestAchievement == null)
			{
				m_BestAchievement = new Achievement(PREFS_BEST_ACHIEVEMENT);
			}
			return m_BestAchievement;
		}
		set
		{
			m_BestAchievement = Achievement.Max(m_BestAchievement, value);
			m_BestAchievement.PrefsName = PREFS_BEST_ACHIEVEMENT;
			m_BestAchievement.Flush();
		}
	}
	private static string PREFS_BEST_ACHIEVEMENT = "achievement_best";
	private static string PREFS_PLAYER_NAME = "player-name";

	public void Pause(bool continute)
	{
		Pause();
	}

	/// <summary>
	/// With reset true, every registered character is revived with onAlive(true) before resuming.
	/// The main character then gets onAlive with the caller's flag as given.
	/// </summary>
	public void Resume(bool reset)
	{
		if(reset)
		{
			for (int i = 0; i < TelvelixGame.Characters.Count; ++i)
			{
				(TelvelixGame.Characters.GetValueAt(i, null) as Character).onAlive(true);
			}
		}
		Resume();
		if (MainCharacter)
		{
			MainCharacter.onAlive(reset);
		}
	}

	/// <summary>
	/// Loads fullscreen and video ads up front and restores the saved name (default "Me"). Each
	/// button in the smile dialog is wired to show its own sprite on the main character and close
	/// the dialog. The method ends with Pause, so the app starts paused.
	/// </summary>
	protected override void onStart ()
	{
		base.onStart ();
		TelvelixAds.InitAdmob("YOUR_ADMOB_APP_ID");
		TelvelixAds.FullScreen.Load ();
		TelvelixAds.Video.Load ();
		string playName = TelvelixPrefs.Default.GetString(PREFS_PLAYER_NAME, "Me");
		TelvelixComponent.SetText(InputMainCharacterName, playName);
		if(MainCharacter)
		{
			MainCharacter.showCharacterClass();
		}

		if(dlgSmile)
		{
			for(int i = 0; i < dlgSmile.gameObject.transform.childCount; ++i)
			{
				Button button = dlgSmile.gameObject.transform.GetChild(i).GetComponent<Button>();
				if(button)
				{
					button.onClick.AddListener( delegate {
						// button is declared inside the loop, so each listener captures its own
						// button and sprite.
						MainCharacter.showSmile(button.GetComponent<Image>().sprite);
						dlgSmile.Close();
					}
					);
				}
			}
		}
		Pause();
	}

	protected override void onUpdate ()
	{
		base.onUpdate ();
		// Score text puts knockouts above the combo: 7 knockouts at combo 3 gives "7", a line
		// break, then "x3".
		if(MainCharacter && State == TelvelixAppState.Running)
		{
			if(ExpBarText)
			{
				ExpBarText.text = "Lv" + MainCharacter.Level + " (" + MainCharacter.Exp.Percent + "%)";
			}
			if(ExpBarImage)
			{
				ExpBarImage.FillAmountX = MainCharacter.Exp.FillAmount;
			}
			showPlayTopList();
			TelvelixComponent.SetText(playScore, MainCharacter.Achievement.Knockout + "\r\nx" + MainCharacter.Achievement.Combo);
		}
	}

	/// <summary>
	/// Hides the main character and makes it unattackable, then shows the last run's results next
	/// to the best ones.
	/// </summary>
	protected override void OnPause ()
	{
		TelvelixComponent.SetActive(homeLayout, true);
		TelvelixComponent.SetActive(actionLayout, false);
		BackgroundSound = BkgHomeSound;
		if(MainCharacter)
		{
			MainCharacter.CanOtherPlayerAttack = false;
			MainCharacter.gameObject.SetActive(false);
			MainCharacter.Achievement.Show(rsComboText, rsKnockOutText, rsKillDeathText, rsGameTimeText);
		}
		BestAchievement.Show (bestComboText, bestKnockOutText, bestKillDeathText, bestGameTimeText);
	}

	protected override void OnResume ()
	{
		BackgroundSound = BkgPlayingSound;

		TelvelixComponent.SetActive(homeLayout, false);
		TelvelixComponent.SetActive(actionLayout, true);
		OnMainCharacterNameChanged ();
		if(MainCharacter)
		{
			MainCharacter.CanOtherPlayerAttack = true;
			MainCharacter.gameObject.SetActive(true);
		}
	}

	protected override void OnClose ()
	{
	}

	/// <summary>
	/// An empty field falls back to the saved name, or "Punch.io" if none is saved, without
	/// overwriting prefs. A non-empty name is saved at once. The label reads "Lv", the level, ". "
	/// and the name.
	/// </summary>
	public void OnMainCharacterNameChanged()
	{
		string playName = TelvelixComponent.GetText(InputMainCharacterName, string.Empty);
		if (string.IsNullOrEmpty(playName))
		{
			playName =  TelvelixPrefs.Default.GetString(PREFS_PLAYER_NAME, "Punch.io");
		}
		else
		{
			TelvelixPrefs.Default.SetString(PREFS_PLAYER_NAME, playName);
			TelvelixPrefs.Default.Save();
		}
		if(MainCharacter)
		{
			MainCharacter.PlayerName = playName;
			TelvelixComponent.SetText(MainCharacter.NameText, "Lv" + MainCharacter.Level + ". " + MainCharacter.PlayerName);
		}
	}

	/// <summary>
	/// Both sound buttons get the same icon, and all three background sources are muted while sound
	/// is off.
	/// </summary>
	protected override void OnEnableSoundChanged ()
	{
		Sprite soundIcon = EnableSound? soundOnSprite: soundOffSprite;
		TelvelixComponent.SetSprite(homeSoundButton, soundIcon);
		TelvelixComponent.SetSprite(playSoundButton, soundIcon);
		if(TelvelixApp.Instance)
		{
			TelvelixComponent.SetMute(BkgHomeSound, !TelvelixApp.Instance.EnableSound);
			TelvelixComponent.SetMute(BkgPlayingSound, !TelvelixApp.Instance.EnableSound);
			TelvelixComponent.SetMute(BkgShopSound, !TelvelixApp.Instance.EnableSound);
		}
	}

	/// <summary>
	/// Shows the combo text; onComboAnimatorCompleted hides it again.
	/// </summary>
	public void OnCombo()
	{
		string text = "Combo x" + MainCharacter.Achievement.Combo;
		TelvelixComponent.SetText(comboText, text);
		TelvelixComponent.SetActive(comboText.gameObject, true);
	}
	public void onComboAnimatorCompleted()
	{
		TelvelixComponent.SetActive(comboText.gameObject, false);
	}
	/// <summary>
	/// Indices 0, 1 and 2 select Video, Fullscreen and Banner in both parallel arrays; any other
	/// index throws IndexOutOfRangeException.
	/// </summary>
	public void testLoadAds(int i)
	{
		TelvelixAds[] ads = new TelvelixAds[] { TelvelixAds.Video, TelvelixAds.FullScreen, TelvelixAds.Banner};
		string[] names = new string[]{"Video", "Fullscreen", "Banner"};
		TelvelixComponent.AppendText(log, "Load " + names[i] + " ads");
		ads [i].Load();
	}
	public void testShowAds(int i)
	{
		TelvelixAds[] ads = new TelvelixAds[] { TelvelixAds.Video, TelvelixAds.FullScreen, TelvelixAds.Banner};
		string[] names = new string[]{"Video", "Fullscreen", "Banner"};
		TelvelixComponent.AppendText(log, "Show " + names[i] + " ads");
		ads [i].Show();
	}
}
