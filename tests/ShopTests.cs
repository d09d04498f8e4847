using System;
using System.Linq;
using System.Reflection;
using GoogleMobileAds.Api;
using Telvelix;
using Telvelix.Dialog;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary> Jobs 9 and 10: the character shop and the skill shop, and the shop rules they rest on. </summary>
public class ShopTests
{
    /// <summary> The cards of a shop's rows, template first, in row order. </summary>
    static T[] Cards<T>(TelvelixDialog dialog) where T : ShopCard
    {
        // Only the two shop dialog types are handled; any other dialog throws on the cast.
        GameObject content = dialog is ShopCharacterDialog c ? c.Content : ((ShopSkillDialog)dialog).Content;
        // False leaves out inactive cards.
        return content.GetComponentsInChildren<T>(false);
    }

    /// <summary> Taps the button at PATH inside a card (every clone row is named "Card(Clone)"). </summary>
    static void Tap(ShopCard card, string path)
    {
        Button button = TelvelixComponent.GetChild(card.gameObject, path).GetComponent<Button>();
        if (!button.isActiveAndEnabled) throw new InvalidOperationException(path + " cannot be tapped");
        button.onClick.Invoke();
        Host.Step(Scene.Frame);
    }

    static void WatchAd(ShopCard card)
    {
        Tap(card, "Buy");
        // The extra 0.2 s lets the video finish within whole frames, so its reward is in before
        // the next assertion.
        Scene.Run(MobileAds.AdPlaySeconds + 0.2f);
    }

    static string Sprite(string path) => Scene.Find(path).GetComponent<Image>().sprite.name;

    [Fact]
    public void CharacterShopShowsEveryCardEquipsAndUnlocksByWatchingAds()
    {
        Game game = Scene.Start();
        Scene.Tap("Canvas/Home/Shop");
        CharacterCard[] cards = Cards<CharacterCard>(game.dlgShop_Char);
        Assert.Equal(new[] { "Boxer", "Ninja", "Giant", "Monk" }, cards.Select(c => c.nameText.text));
        Assert.Equal("EQUIPPED", cards[0].buyText.text);
        Assert.Equal("0/2", cards[1].watchAdsInfo.text);
        Assert.Equal("Knockout 0/10", cards[2].buyText.text);
        Assert.Equal("Combo 0/3", cards[3].buyText.text);
        // Checks that the root-path lookup reaches the same component as the card list for the
        // fourth row.
        Assert.Same(cards[3], Scene.Find("Canvas/Dialogs/ShopCharacter/Content/Card(Clone)#3").GetComponent<CharacterCard>());
        Assert.False(cards[2].buyButton.gameObject.activeSelf);

        Tap(cards[1], "InfoButton");
        Assert.True(cards[1].IsInfoShowing);
        Assert.False(cards[0].IsInfoShowing);
        Assert.Equal("Ninja", cards[1].infoTitleText.text);
        Assert.Equal("Watch two videos to unlock the ninja.", cards[1].infoDescText.text);
        Host.SetMouse(new Vector3(390, 230), true);   // the screen's top right corner
        Scene.Run(Scene.Frame);
        Host.SetMouse(Vector3.zero, false);
        Assert.False(cards[1].IsInfoShowing);

        // A video closed before its reward credits nothing, then or with the next reward.
        MobileAds.AdPlaySeconds = 1000;
        Tap(cards[1], "Buy");
        // The play length goes back to 1 before the close, so later WatchAd calls wait only about
        // 1.2 s. The private OnAdClosed delegate is raised by reflection to close the long video
        // before it ends.
        MobileAds.AdPlaySeconds = 1;
        ((EventHandler<EventArgs>)typeof(RewardBasedVideoAd).GetField("OnAdClosed", BindingFlags.Instance | BindingFlags.NonPublic)
            .GetValue(RewardBasedVideoAd.Instance))(RewardBasedVideoAd.Instance, EventArgs.Empty);
        // Waits past the video's reload delay, so the next Buy has a video to show.
        Scene.Run(TelvelixAds.Video.ReloadSecond + 0.2f);
        WatchAd(cards[1]);
        Assert.Equal("1/2", cards[1].watchAdsInfo.text);
        // The count still reading 1/2 after a restart shows the progress was saved.
        game = Scene.Restart();
        Scene.Tap("Canvas/Home/Shop");
        cards = Cards<CharacterCard>(game.dlgShop_Char);
        Assert.Equal("1/2", cards[1].watchAdsInfo.text);
        WatchAd(cards[1]);
        Assert.Equal("equip", cards[1].buyButton.GetComponent<Image>().sprite.name);

        Tap(cards[1], "Buy");
        Assert.Equal("EQUIPPED", cards[1].buyText.text);
        Assert.True(cards[0].buyButton.gameObject.activeSelf);
        Assert.Equal("Ninja body", game.avatarBody.sprite.name);
        Assert.Equal("Ninja big hand", Sprite("Canvas/Action/Skill1/Image"));
        Scene.Tap("Canvas/Dialogs/ShopCharacter/Close");
        // Closing the character shop switches back from the shop music to the home music.
        Assert.True(game.BkgHomeSound.isPlaying);
        Assert.False(game.BkgShopSound.isPlaying);

        game = Scene.Restart();
        Assert.Equal("Ninja", game.MainCharacter.characterClass.Name);
        Assert.Equal("Ninja body", game.avatarBody.sprite.name);
    }

    [Fact]
    public void SkillShopEquipsIntoTheSlotMovingItOutOfTheOtherAndSavesPerCharacter()
    {
        Game game = Scene.Start();
        Scene.Tap("Canvas/Home/Shop");
        CharacterCard[] chars = Cards<CharacterCard>(game.dlgShop_Char);
        // In a fresh game, tapping the second character's skill slot does not open the skill shop.
        Tap(chars[1], "Skill1");
        Assert.False(game.dlgShop_Skill.IsShowing);

        Tap(chars[0], "Skill1");
        Assert.True(game.dlgShop_Skill.IsShowing);
        SkillCard[] skills = Cards<SkillCard>(game.dlgShop_Skill);
        Assert.Equal(6, skills.Length);
        Assert.Equal("EQUIPPED", skills[0].buyText.text);
        Assert.Equal("Boxer double hand", skills[1].skillImage.sprite.name);

        Tap(skills[1], "InfoButton");
        Assert.Equal("Double hand", skills[1].infoTitleText.text);
        Assert.Equal("Punch with both hands for 5 sec", skills[1].infoDescText.text);
        // A press inside the info panel keeps it open, and a press far outside closes it. The
        // mouse is released afterwards so later frames see no held button.
        Host.SetMouse(skills[1].infoContent.transform.position, true);
        Scene.Run(Scene.Frame);
        Assert.True(skills[1].IsInfoShowing);
        Host.SetMouse(new Vector3(-10000, -10000), true);
        Scene.Run(Scene.Frame);
        Host.SetMouse(Vector3.zero, false);
        Assert.False(skills[1].IsInfoShowing);

        Tap(skills[1], "Buy");
        Assert.Equal("EQUIPPED", skills[1].buyText.text);
        Assert.True(skills[0].buyButton.gameObject.activeSelf);
        Scene.Tap("Canvas/Dialogs/ShopSkill/Close");
        Assert.Equal(TelvelixAppState.Pausing, game.State);   // opened in the paused character shop: stays paused
        Assert.Equal("Boxer double hand", chars[0].SkillImage_1.sprite.name);
        Assert.Equal("Boxer big hand", chars[0].SkillImage_2.sprite.name);
        Assert.Equal("Boxer double hand", Sprite("Canvas/Action/Skill1/Image"));
        Assert.Equal("Boxer big hand", Sprite("Canvas/Action/Skill2/Image"));

        game = Scene.Restart();
        // After a restart, the skills load per character: the first character gets what was
        // equipped here, and the second keeps its own slots.
        Assert.Equal("Double hand", game.SupportCharacters[0].Skill_1.Name);
        Assert.Equal("Big hand", game.SupportCharacters[0].Skill_2.Name);
        Assert.Equal("Big hand", game.SupportCharacters[1].Skill_1.Name);
        Assert.Equal("Boxer double hand", Sprite("Canvas/Action/Skill1/Image"));
    }

    [Fact]
    public void ShopInfoUnlocksAtTheRequiredCountAndSavesProgressPerName()
    {
        Scene.Start();
        ShopInfo sword = new ShopInfo { Name = "Sword", BuyRequestCount = 2 };
        Assert.False(sword.IsUnlocked);
        Assert.True(new ShopInfo { Name = "Free" }.IsUnlocked);

        sword.CurrentCount = 2;
        // A negative count leaves the stored count unchanged.
        sword.CurrentCount = -1;
        Assert.Equal(2, sword.CurrentCount);
        Assert.True(sword.IsUnlocked);
        // Progress is saved under "si_" plus the name.
        Assert.Equal(2, TelvelixPrefs.Default.GetInt("si_Sword", 0));

        Scene.Restart();
        // The saved count is found by name alone, so a different BuyRequestCount keeps it. An
        // unsaved name starts at 0.
        Assert.Equal(2, new ShopInfo { Name = "Sword", BuyRequestCount = 3 }.CurrentCount);
        Assert.Equal(0, new ShopInfo { Name = "Shield" }.CurrentCount);
    }

    [Fact]
    public void SkillInfoReadsJsonWithDefaultsAndFillsDescriptionPlaceholders()
    {
        // The fields are set first, to show that keys missing from the JSON reset to 0 and the
        // description resets to the default format.
        SkillInfo skill = new SkillInfo { Value = 3, EachSecond = 2, Duration = 4, Description = "old" };
        skill.FromJSONObject(new JSONObject("{\"skill-type\":\"MoveSpeed\"}"));
        Assert.Equal(SkillType.MoveSpeed, skill.Type);
        Assert.Equal(new[] { 0f, 0f, 0f }, new[] { skill.Value, skill.EachSecond, skill.Duration });
        Assert.Equal(SkillInfo.DEF_DESC_FORMAT, skill.Description);

        Assert.Equal("Recuperate 10 heart each 1 sec maintain in 6 sec", new SkillInfo().ToString());
        // The placeholders are filled in: #type with the lowercased type, #value, #duration, and
        // #reuse from ReuseAfterSecond. BigHand, 2, 5 and 7 give "bighand x2 5 sec, again in 7".
        skill = new SkillInfo(new JSONObject("{\"skill-type\":\"BigHand\",\"value\":2,\"duration\":5,\"description\":\"#type x#value #duration sec, again in #reuse\"}"));
        skill.ReuseAfterSecond = 7;
        Assert.Equal("bighand x2 5 sec, again in 7", skill.ToString());
    }

    [Fact]
    public void GetSkillUnlockedSkipsByIdIgnoringNullsAndLockedSkills()
    {
        Game game = Scene.Start();
        SkillInfo[] all = game.SupportSkills;
        // A null list skips nothing. Null entries are ignored, and an entry is skipped by matching
        // Id, even on a new object.
        Assert.Same(all[0], SkillInfo.GetSkillUnlocked(null));
        Assert.Same(all[1], SkillInfo.GetSkillUnlocked(new[] { null, new SkillInfo { Id = all[0].Id } }));
        // Skipping the first four leaves no unlocked skill in a fresh game.
        Assert.Null(SkillInfo.GetSkillUnlocked(all.Take(4).ToArray()));
    }
}
