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
    public void ExploreSmile()
    {
        Game game = Scene.Start(bots: 0);
        Scene.Tap("Canvas/Home/Play");
        Character main = game.MainCharacter;
        Scene.Tap("Canvas/Action/Smile");
        output.WriteLine($"dialog {game.dlgSmile.IsShowing}");
        Scene.Tap("Canvas/Dialogs/Smile/laugh");
        output.WriteLine($"dialog {game.dlgSmile.IsShowing} smile {main.smileImage.gameObject.activeSelf} {main.smileImage.sprite.name}");
        Scene.Run(4.8f);
        output.WriteLine($"smile {main.smileImage.gameObject.activeSelf}");
        Scene.Run(0.3f);
        output.WriteLine($"smile {main.smileImage.gameObject.activeSelf}");
        foreach (var e in Host.Exceptions) output.WriteLine(e.ToString());
    }
}
