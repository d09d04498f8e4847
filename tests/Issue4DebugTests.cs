using System;
using Telvelix;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Xunit.Abstractions;

public class Issue4DebugTests
{
    readonly ITestOutputHelper output;
    public Issue4DebugTests(ITestOutputHelper o) { output = o; }
    [Fact]
    public void Debug()
    {
        for (int run = 0; run < 5; run++) {
        Game game = Scene.Start(bots: 1);
        Scene.Tap("Canvas/Home/Play");
        Character bot = Scene.Find("Canvas/Content/Bot1").GetComponent<Character>();
        Image botSmile = bot.smileImage;
        bool last = false;
        for (float t = 0; t < 60; t += Scene.Frame) { Host.Step(Scene.Frame); if (botSmile.gameObject.activeSelf != last) { last = !last; output.WriteLine($"{run} t={Time.time:F2} smile {last} {botSmile.sprite?.name} bot active {bot.gameObject.activeSelf} {bot.State}"); } }
        }
    }
}
