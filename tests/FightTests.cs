using System;
using Telvelix;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class FightTests
{
    readonly ITestOutputHelper output;
    public FightTests(ITestOutputHelper o) { output = o; }

    [Fact]
    public void Explore()
    {
        Game game = Scene.Start(bots: 0);
        Scene.Tap("Canvas/Home/Play");
        Character target = SceneBuilder.AddCharacter(game, "Target", false, new Vector3(0, 60));
        Scene.Run(0.1f);
        Character main = game.MainCharacter;
        output.WriteLine($"main heart {main.Heart.Value}/{main.Heart.Max} level {main.Level.Value} target heart {target.Heart.Value}/{target.Heart.Max} lvl {target.Level.Value} state {target.State}");
        output.WriteLine($"arrow {main.ArrowImage.rectTransform.localPosition.y} hand {main.LeftHandImage.transform.localPosition.x},{main.LeftHandImage.transform.localPosition.y}");
        Scene.Key(KeyCode.Space);
        for (int i = 0; i < 20; i++)
        {
            Host.Step(Scene.Frame);
            var l = main.LeftHandImage.transform.localPosition; var r = main.RightHandImage.transform.localPosition;
            output.WriteLine($"{i} L {l.x:F1},{l.y:F1} R {r.x:F1},{r.y:F1} target {target.Heart.Value} mainstate {main.State}");
        }
        foreach (var e in Host.Exceptions) output.WriteLine(e.ToString());
    }
}
