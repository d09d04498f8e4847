/*
 * Tests that boot the game through Scene and check the home screen, naming, sound, back key and
 * store links by running frames, taps and keys, then reading UI state, console output and the
 * prefs file. Each test starts a fresh game with its own temporary data folder, and Restart reuses
 * that folder so a test can check what the previous run saved. Web requests and OpenURL calls are
 * checked through the lines they write to the console.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using Telvelix;
using UnityEngine;
using Xunit;

/// <summary> Jobs 1, 2, 11, 12 and 15: the start, name and play, sound, back key and quit, market links. </summary>
public class StartTests
{
    /// <summary>
    /// Swaps Console.Out for a StringWriter while action runs and restores the old writer in
    /// finally, so a throwing action does not leave the console redirected.
    /// </summary>
    static string CaptureConsole(Action action)
    {
        TextWriter old = Console.Out;
        StringWriter writer = new StringWriter();
        Console.SetOut(writer);
        try { action(); }
        finally { Console.SetOut(old); }
        return writer.ToString();
    }

    [Fact]
    public void StartShowsHomePausedWithSavedNameClassBestRecordAndMusic()
    {
        Game game = Scene.Start();

        Assert.Equal(TelvelixAppState.Pausing, game.State);
        Assert.True(game.homeLayout.activeSelf);
        Assert.False(game.actionLayout.activeSelf);
        Assert.Equal("Me", Scene.Text("Canvas/Home/Name"));
        Assert.Equal("Boxer body", game.avatarBody.sprite.name);
        Assert.Equal("0/0 (0%)", Scene.Text("Canvas/Home/Best/KillDeath"));
        Assert.True(game.BkgHomeSound.isPlaying);
        Assert.False(game.BkgPlayingSound.isPlaying);
    }

    [Fact]
    public void SettingsRequestIsRetriedEveryTenSecondsWithoutServer()
    {
        // Redirection starts before Scene.Start so that the first settings request, sent at
        // startup, is captured too.
        StringWriter log = new StringWriter();
        TextWriter old = Console.Out;
        Console.SetOut(log);
        try
        {
            Game game = Scene.Start();
            // RunUntil waits in real time for "Response: 0", the logged result of posting to a
            // port where no server answers. The counts then require the first POST to stay alone
            // for 9 more game seconds and a second one to appear by 10.5.
            Assert.True(Scene.RunUntil(() => log.ToString().Contains("Response: 0")));
            Scene.Run(9);
            Assert.Single(Regex.Matches(log.ToString(), "TelvelixWeb POST http://127.0.0.1:9/api/setting.php"));
            Scene.Run(1.5f);
            Assert.Equal(2, Regex.Matches(log.ToString(), "TelvelixWeb POST http://127.0.0.1:9/api/setting.php").Count);
            Assert.False(game.IsAppSettingLoaded);
        }
        finally { Console.SetOut(old); }
    }

    [Fact]
    public void PlayShowsActionLayoutNamesTheCharacterAndSavesTheName()
    {
        Game game = Scene.Start();
        game.InputMainCharacterName.text = "Alice";
        Scene.Tap("Canvas/Home/Play");

        Assert.True(game.actionLayout.activeSelf);
        Assert.False(game.homeLayout.activeSelf);
        Assert.Equal("Lv1. Alice", game.MainCharacter.NameText.text);

        // Restart keeps DataPath, so the name saved by Play is read back from the same prefs.
        game = Scene.Restart();
        Assert.Equal("Alice", Scene.Text("Canvas/Home/Name"));

        // With an empty name field, Play keeps the saved "Alice" instead of naming the character
        // blank.
        game.InputMainCharacterName.text = string.Empty;
        Scene.Tap("Canvas/Home/Play");
        Scene.Run(0.5f);
        Assert.Equal("Lv1. Alice", game.MainCharacter.NameText.text);
    }

    [Fact]
    public void SoundButtonSwitchesIconAndMuteAndIsSavedOnQuit()
    {
        Game game = Scene.Start();
        Scene.Tap("Canvas/Home/Sound");

        Assert.Equal("sound off", game.homeSoundButton.sprite.name);
        Assert.True(game.BkgHomeSound.mute);

        // After Quit and Restart, the mute shows on the play button and playing music too, not
        // only on the home ones.
        Host.Quit();
        game = Scene.Restart();
        Assert.Equal("sound off", game.playSoundButton.sprite.name);
        Assert.True(game.BkgPlayingSound.mute);

        Scene.Tap("Canvas/Home/Sound");
        Assert.False(game.BkgHomeSound.mute);
        Assert.Equal("sound on", game.homeSoundButton.sprite.name);
    }

    [Fact]
    public void BackKeyPausesThenAsksToQuitAndOkQuitsSavingPrefs()
    {
        Game game = Scene.Start();
        game.InputMainCharacterName.text = "Bob";
        Scene.Tap("Canvas/Home/Play");
        // Storing "sound" gives the final file check a key that must reach default.pref when OK
        // quits.
        TelvelixPrefs.Default.SetInt("sound", 0);

        Scene.Key(KeyCode.Escape);
        Assert.Equal(TelvelixAppState.Pausing, game.State);
        Assert.True(game.homeLayout.activeSelf);

        // A second Escape, while already paused, opens the quit dialog; Cancel closes it and
        // leaves the game paused and running.
        Scene.Key(KeyCode.Escape);
        Assert.True(game.dlgQuitApp.IsShowing);
        Scene.Tap("Canvas/Dialogs/Quit/buttons/btnCancel");
        Assert.False(game.dlgQuitApp.IsShowing);
        Assert.Equal(TelvelixAppState.Pausing, game.State);
        Assert.False(Host.HasQuit);

        Scene.Key(KeyCode.Escape);
        Scene.Tap("Canvas/Dialogs/Quit/buttons/btnOK");
        Assert.True(Host.HasQuit);
        Assert.Contains("sound", File.ReadAllText(Path.Combine(Scene.DataPath, "default.pref")));
    }

    [Fact]
    public void MarketButtonsOpenMarketAddresses()
    {
        Scene.Start();
        string log = CaptureConsole(() =>
        {
            Scene.Tap("Canvas/Home/AppInfo");
            Scene.Tap("Canvas/Home/MoreApps");
        });
        // The expected link uses Application.bundleIdentifier, so it matches whatever app id the
        // game reports.
        Assert.Contains("OpenURL: market://details?id=" + Application.bundleIdentifier, log);
        Assert.Contains("OpenURL: market://search?q=pub:SamplePublisher", log);
    }
}
