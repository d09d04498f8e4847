/*
 * Plays whole game sessions through the Scene and Host helpers and checks what a player and the
 * server see. Covered are settings fetched at start, knockout through game over and its report,
 * revive and countdown, the home screen's last and best records, the ad test buttons, and ad
 * events. Server runs the GameServer.dll process and collects its stdout; Answering replies to
 * every request with one fixed status and counts gameover.php posts. ConsoleOutput and Capture
 * redirect Console.Out so the ads lines the game prints can be asserted. Scene.Run advances game
 * time, while Thread.Sleep gives background HTTP threads real time.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using Telvelix;
using Telvelix.Characters;
using UnityEngine;
using Xunit;

/// <summary>
/// Jobs 1 (settings from the server), 6 (game over), 7 (revive), 8 (home and best record) and 14 (ad
/// test buttons), played against the game server stand-in; and the rules behind them.
/// </summary>
public class GameOverTests
{
    /// <summary> The game server stand-in, started as its README says, on a free port. </summary>
    sealed class Server : IDisposable
    {
        readonly Process process;
        /// <summary>
        /// Filled from the process's output thread and read by tests, so every access takes a lock
        /// on this list.
        /// </summary>
        readonly List<string> lines = new List<string>();
        public readonly string Url;

        public Server()
        {
            // The port is passed to the process as its only argument after the dll path, and Url
            // points at the same port.
            int port = FreePort();
            Url = "http://127.0.0.1:" + port;
            ProcessStartInfo info = new ProcessStartInfo("dotnet")
            {
                WorkingDirectory = AppContext.BaseDirectory,
                RedirectStandardOutput = true,
                UseShellExecute = false,
            };
            info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "GameServer.dll"));
            info.ArgumentList.Add(port.ToString());
            process = Process.Start(info);
            // Null Data marks the end of the stream and is skipped.
            process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (lines) lines.Add(e.Data); };
            process.BeginOutputReadLine();
            // The constructor blocks for up to 20 s until the process prints "listening", so no
            // test posts before it is serving.
            if (!Wait(() => Output.Contains("listening"), 20)) throw new InvalidOperationException("GameServer did not start");
        }

        public string Output { get { lock (lines) return string.Join("\n", lines); } }

        /// <summary>
        /// Kill then WaitForExit, so the process is gone before Dispose releases the handle.
        /// </summary>
        public void Stop() { if (!process.HasExited) { process.Kill(); process.WaitForExit(); } }

        public void Dispose() { Stop(); process.Dispose(); }
    }

    /// <summary> A tiny HTTP server answering every request with one status and counting the posts. </summary>
    sealed class Answering : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        public readonly string Url;
        /// <summary>
        /// Incremented on the listener thread and read on the test thread, hence Interlocked and
        /// Volatile.
        /// </summary>
        int gameOverPosts;

        public Answering(int status)
        {
            Url = "http://127.0.0.1:" + FreePort();
            listener.Prefixes.Add(Url + "/");
            listener.Start();
            // A background thread so a blocked GetContext cannot keep the test process alive.
            // Closing the listener in Dispose makes GetContext throw, which ends the loop through
            // the empty catch.
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        HttpListenerContext ctx = listener.GetContext();
                        // Only requests whose path ends in gameover.php are counted, while every
                        // request gets the status.
                        if (ctx.Request.Url.AbsolutePath.EndsWith("gameover.php")) Interlocked.Increment(ref gameOverPosts);
                        ctx.Response.StatusCode = status;
                        ctx.Response.Close();
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
        }

        public int GameOverPosts { get { return Volatile.Read(ref gameOverPosts); } }

        public void Dispose() { listener.Close(); }
    }

    static int FreePort()
    {
        // Port 0 asks the system for any free loopback port, which is read back and released for
        // the caller to bind.
        TcpListener l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    static bool Wait(Func<bool> condition, float seconds)
    {
        DateTime end = DateTime.Now.AddSeconds(seconds);
        // Polls every 20 ms in real time; returns false as soon as the deadline passes with the
        // condition still false.
        while (!condition()) { if (DateTime.Now > end) return false; Thread.Sleep(20); }
        return true;
    }

    /// <summary> Starts a game without bots on the server and taps Play. </summary>
    static Game Play(string server, bool settings = false)
    {
        Game game = Scene.Start(0, server);
        // When settings is true the game must first report its app settings as loaded; otherwise
        // this assert passes at once.
        Assert.True(!settings || Scene.RunUntil(() => game.IsAppSettingLoaded));
        Scene.Tap("Canvas/Home/Play");
        return game;
    }

    /// <summary> The main character loses its last health; the game's own update knocks it out. </summary>
    static void Knockout(Game game)
    {
        // Only health is set; the knockout itself must come from the game's next frame update.
        game.MainCharacter.Heart.Value = 0;
        Host.Step(Scene.Frame);
    }

    /// <summary> What the game prints to the console while it is alive. </summary>
    sealed class ConsoleOutput : IDisposable
    {
        readonly TextWriter old = Console.Out;
        readonly StringWriter writer = new StringWriter();

        /// <summary>
        /// Console output goes through a synchronized writer because the game may print from other
        /// threads.
        /// </summary>
        public ConsoleOutput() { Console.SetOut(TextWriter.Synchronized(writer)); }

        public string Text { get { lock (writer) return writer.ToString(); } }

        /// <summary>
        /// Restores the writer that was current at construction, so nested captures must be
        /// disposed in reverse order.
        /// </summary>
        public void Dispose() { Console.SetOut(old); }
    }

    static string Capture(Action action)
    {
        using ConsoleOutput output = new ConsoleOutput();
        action();
        // Text is read before the using declaration disposes the capture at the end of the method.
        return output.Text;
    }

    [Fact]
    public void ServerSettingsReachSkillShopInfoAndCharacterCollider()
    {
        using Server server = new Server();
        Game game = Scene.Start(0, server.Url);
        // Settings must be loaded before the shop and character read them; the texts and sizes
        // asserted below are expected from the server's reply.
        Assert.True(Scene.RunUntil(() => game.IsAppSettingLoaded));

        Scene.Tap("Canvas/Home/Shop");
        Scene.Tap("Canvas/Dialogs/ShopCharacter/Content/Card/Skill1");
        Scene.Tap("Canvas/Dialogs/ShopSkill/Content/Card/InfoButton");
        Assert.Equal("Server: hands grow for 5s", Scene.Text("Canvas/Dialogs/ShopSkill/Content/Card/Info/Panel/Desc"));
        Scene.Tap("Canvas/Dialogs/ShopSkill/Close");
        Scene.Tap("Canvas/Dialogs/ShopCharacter/Close");

        Scene.Tap("Canvas/Home/Play");
        Assert.Equal(40, game.MainCharacter.GetComponent<CircleCollider2D>().radius);
        Assert.Equal(new Vector3(-30, 20), game.avatarLeftHand.rectTransform.localPosition);
    }

    [Fact]
    public void KnockoutPlaysClipThenGameOverDialogReportsToServerAndSavesBest()
    {
        using Server server = new Server();
        Game game = Play(server.Url, true);
        game.MainCharacter.Level.Value = 2;
        string ads = Capture(() =>
        {
            Scene.Run(122);   // past the 120 s between full-screen ads
            Knockout(game);
            Assert.True(game.MainCharacter.KnockoutAnimator.gameObject.activeSelf);
            // The dialog waits for the knockout clip; it must not be shown while the clip plays.
            Assert.False(game.dlgGameOver.IsShowing);
            Scene.Run(Animator.ClipLength);
            Assert.False(game.MainCharacter.KnockoutAnimator.gameObject.activeSelf);
        });

        Assert.True(game.dlgGameOver.IsShowing);
        Assert.Equal("2\r\n0\r\n0\r\n02' 02 s", Scene.Text("Canvas/Dialogs/GameOver/content/contentText"));
        Assert.Contains("Ads: full-screen ad shown", ads);
        // The report arrives asynchronously, so the test waits for the server to log it before
        // reading the single gameover.php line.
        Assert.True(Scene.RunUntil(() => server.Output.Contains("gameover.php")));
        string report = server.Output.Split('\n').Single(l => l.StartsWith("gameover.php"));
        // Each JSON part is matched loosely with [^}]*, so only the named fields are fixed, not
        // their order or neighbours.
        Assert.Matches(@"player-name=Me level=2 achievement=\{[^}]*'death':1[^}]*\} character=\{[^}]*'collider':40[^}]*'id':1[^}]*\} skill_1=\{[^}]*'id':1[^}]*\} skill_2=\{[^}]*'id':2[^}]*\}$", report);
        Assert.Equal(1, game.BestAchievement.Death);
        // '? accepts the death count written either quoted or unquoted in the saved prefs file.
        Assert.Matches("'achievement_best':\\{[^}]*'death':'?1", File.ReadAllText(Path.Combine(Scene.DataPath, "default.pref")));
    }

    [Fact]
    public void WatchRevivesKeepingLevelAndCloseCountsDownToLevelOne()
    {
        using ConsoleOutput output = new ConsoleOutput();
        // No server is started at this address in this test, so it runs without server settings.
        Game game = Play("http://127.0.0.1:9");
        game.MainCharacter.Level.Value = 3;
        Knockout(game);
        Scene.Run(Animator.ClipLength);

        Scene.Tap("Canvas/Dialogs/GameOver/Watch");
        Assert.Contains("Ads: rewarded video shown", output.Text);
        // The rewarded video must finish playing, then the revive closes the dialog and restores
        // full health at the same level.
        Scene.Run(MobileAdsPlay + 0.2f);
        Assert.False(game.dlgGameOver.IsShowing);
        Assert.Equal(3, (int)game.MainCharacter.Level.Value);
        Assert.Equal(TelvelixCharacterState.Walking, game.MainCharacter.State);
        Assert.Equal(game.MainCharacter.Heart.Max, game.MainCharacter.Heart.Value);

        Knockout(game);
        Scene.Run(Animator.ClipLength);
        Scene.Tap("Canvas/Dialogs/GameOver/buttons/btnCancel");
        Assert.False(game.dlgGameOver.IsShowing);
        List<string> counted = new List<string>();
        // Samples the counter every half second of game time and records each text once, until the
        // counter hides.
        while (game.timeCouterText.gameObject.activeInHierarchy)
        {
            if (counted.LastOrDefault() != game.timeCouterText.text) counted.Add(game.timeCouterText.text);
            Scene.Run(0.5f);
        }
        Assert.Equal(new[] { "5", "4", "3", "2", "1" }, counted);
        // Closing the dialog instead of watching puts the character back at level 1 after the
        // countdown.
        Assert.Equal(1, (int)game.MainCharacter.Level.Value);
        Assert.True(game.MainCharacter.gameObject.activeSelf);
        // Both knockouts came within the first 120 s: no full-screen ad.
        Assert.DoesNotContain("full-screen ad shown", output.Text);
    }

    static float MobileAdsPlay { get { return GoogleMobileAds.Api.MobileAds.AdPlaySeconds; } }

    [Fact]
    public void HomeShowsLastResultAndBestRecordWhichSurvivesRestart()
    {
        Game game = Play("http://127.0.0.1:9");
        Scene.Run(3);
        Knockout(game);
        // Escape leaves game over for the home screen.
        Scene.Key(KeyCode.Escape);

        Assert.True(game.homeLayout.activeSelf);
        // One knockout with no kills gives 0/1 (0%). The 3 s played show as 00' 03 s in both the
        // last result and the best record.
        Assert.Equal("0/1 (0%)", Scene.Text("Canvas/Home/LastResult/KillDeath"));
        Assert.Equal("00' 03 s", Scene.Text("Canvas/Home/LastResult/Time"));
        Assert.Equal("0/1 (0%)", Scene.Text("Canvas/Home/Best/KillDeath"));
        Assert.Equal("00' 03 s", Scene.Text("Canvas/Home/Best/Time"));

        Host.Quit();
        // Quit then Restart; the best record must be read back from saved prefs, not kept in
        // memory.
        Scene.Restart();
        Assert.Equal("0/1 (0%)", Scene.Text("Canvas/Home/Best/KillDeath"));
        Assert.Equal("00' 03 s", Scene.Text("Canvas/Home/Best/Time"));
    }

    [Fact]
    public void AdTestButtonsLogAndLoadOrShowEachAdAndAVideoAgain()
    {
        Game game = Scene.Start();
        string ads = Capture(() =>
        {
            foreach (string name in new[] { "Video", "Fullscreen", "Banner" })
            {
                // Each ad type is loaded, given 0.2 s, shown, then given its play time before the
                // next one.
                Scene.Tap("Canvas/Home/AdsTest/Load" + name);
                Scene.Run(0.2f);
                Scene.Tap("Canvas/Home/AdsTest/Show" + name);
                Scene.Run(MobileAdsPlay + 0.2f);
            }
            // A video that has been shown must be loadable again, which is why two rewarded-video
            // lines are expected.
            Scene.Tap("Canvas/Home/AdsTest/LoadVideo");
            Scene.Run(0.2f);
            Assert.True(TelvelixAds.Video.IsLoaded);
            Scene.Tap("Canvas/Home/AdsTest/ShowVideo");
        });

        // Each button press appends its log text with no separator between entries.
        Assert.Equal("Load Video adsShow Video adsLoad Fullscreen adsShow Fullscreen adsLoad Banner adsShow Banner adsLoad Video adsShow Video ads",
            Scene.Text("Canvas/Home/Log"));
        Assert.Equal(2, Regex.Matches(ads, "Ads: rewarded video shown").Count);
        Assert.Single(Regex.Matches(ads, "Ads: full-screen ad shown"));
        Assert.Single(Regex.Matches(ads, "Ads: banner shown"));
    }

    [Fact]
    public void AdEventsReachOnlyHandlersStillSubscribedAndAReloadedVideoRewardsOnce()
    {
        Scene.Start();
        Scene.Run(0.2f);                         // the video preloaded at start
        int closed = 0;
        EventHandler onClosed = (s, e) => closed++;
        TelvelixAds.Video.Closed += onClosed;
        TelvelixAds.Video.Close();
        // Close queues the event; removing the handler before the next frame must stop it from
        // being called, and must not throw.
        TelvelixAds.Video.Closed -= onClosed;   // gone before the queued event runs
        Host.Step(Scene.Frame);
        Assert.Equal(0, closed);
        Assert.DoesNotContain(Host.Exceptions, e => e is NullReferenceException);

        int rewards = 0;
        TelvelixAds.Video.Rewareded += (s, e) => rewards++;
        TelvelixAds.Video.Load();                // loaded again after Close
        Scene.Run(0.2f);
        TelvelixAds.Video.Show();
        Scene.Run(MobileAdsPlay + 0.2f);
        // The handler sees exactly one reward for one show after the reload.
        Assert.Equal(1, rewards);
    }

    [Fact]
    public void MaxTakesEachStatSeparatelyAndNullAsZero()
    {
        Achievement a = new Achievement { Combo = 4, Knockout = 1, Death = 0, GameTime = 30 };
        Achievement b = new Achievement { Combo = 2, Knockout = 5, Death = 3, GameTime = 10 };
        Achievement max = Achievement.Max(a, b);
        // Each field is the larger of the two separately, so the result matches neither input as a
        // whole.
        Assert.Equal((4, 5, 3, 30f), (max.Combo, max.Knockout, max.Death, max.GameTime));
        // A null side acts as all zeros, so the result equals b.
        max = Achievement.Max(null, b);
        Assert.Equal((2, 5, 3, 10f), (max.Combo, max.Knockout, max.Death, max.GameTime));
    }

    [Fact]
    public void KillDeathCountsNoDeathsAsOne()
    {
        // The expected percentages fit Knockout / (Knockout + Death) with zero deaths counted as
        // one: 3/(3+1) = 75% and 1/(1+3) = 25%.
        Assert.Equal("3/0 (75%)", new Achievement { Knockout = 3 }.Kill_Death);
        Assert.Equal("1/3 (25%)", new Achievement { Knockout = 1, Death = 3 }.Kill_Death);
    }

    [Fact]
    public void ReportIsResentEveryTenSecondsOnServerErrorButNotOn404()
    {
        using ConsoleOutput output = new ConsoleOutput();
        using Answering failing = new Answering(500);
        Game game = Play(failing.Url);
        Knockout(game);
        // The game prints the status it got for gameover.php; waiting for it confirms the first
        // post failed with 500.
        Assert.True(Scene.RunUntil(() => output.Text.Contains("gameover.php'\nResponse: 500")));
        Scene.Run(9.5f);
        // After 9.5 s of game time, a short real-time pause lets any early resend reach the
        // listener; there must still be only one.
        Thread.Sleep(300);
        Assert.Equal(1, failing.GameOverPosts);
        // The retry must arrive once the 10 s interval has passed.
        Assert.True(Scene.RunUntil(() => failing.GameOverPosts == 2));

        using Answering missing = new Answering(404);
        game = Play(missing.Url);
        Knockout(game);
        Assert.True(Scene.RunUntil(() => output.Text.Contains("gameover.php'\nResponse: 404")));
        // After 21 s, past two 10 s intervals, a 404 must have caused no resend.
        Scene.Run(21);
        Thread.Sleep(300);
        Assert.Equal(1, missing.GameOverPosts);
    }
}
