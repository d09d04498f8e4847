/*
 * Tests the fight rules by starting the game through Scene, tapping Play and stepping frames:
 * punches, knockouts, combos, experience and levels, the top list, ids, bots, skills, health
 * regeneration and smiles. Target adds a fighter at a given y in front of the main character, and
 * Hit, Punch and HeartFill wrap the key presses and reads the tests share. Some checked state is
 * static: Game.AddTopList fills Game.topListCharacter, and ChaseCount reads a private static field
 * of AICharacter by reflection.
 */
using System;
using System.Reflection;
using Telvelix;
using Telvelix.Characters;
using Telvelix.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary> Jobs 3, 4, 5 and 13: punches, bots, special skills and hearts, smiles; and the fight's rules. </summary>
public class FightTests
{
    /// <summary>
    /// Never reset, so target names stay unique across all tests run in one process.
    /// </summary>
    static int s_Targets;

    /// <summary> A new game playing, with no bots. </summary>
    static Game Play()
    {
        Game game = Scene.Start(bots: 0);
        Scene.Tap("Canvas/Home/Play");
        return game;
    }

    /// <summary> A fighter (not a bot) in reach in front of the main character, with the given health. </summary>
    static Character Target(Game game, float health, float y = 60)
    {
        // The counter is increased before use, so the first target is named Target1; one frame is
        // stepped before the health is set.
        Character target = SceneBuilder.AddCharacter(game, "Target" + ++s_Targets, false, new Vector3(0, y));
        Scene.Run(Scene.Frame);
        target.Heart.Value = health;
        return target;
    }

    /// <summary> Space punches; runs until a target in reach is hit. </summary>
    static void Hit()
    {
        Scene.Key(KeyCode.Space);
        Scene.Run(0.1f);
    }

    /// <summary> Space punches, then runs until the hand is back and ready again. </summary>
    static void Punch()
    {
        Hit();
        Scene.Run(0.5f);
    }

    static float HeartFill(Character c, int index)
    {
        // Reads the horizontal fill of the heart image at that index under HeartLayout; at 50
        // health the tests expect the first heart full and the second empty.
        return c.HeartLayout.transform.GetChild(index).GetComponent<TelvelixImage>().FillAmountX;
    }

    // Job 3.
    [Fact]
    public void SpaceAndAttackButtonPunchWithAHandThatTravelsToTheArrow()
    {
        Game game = Play();
        Character main = game.MainCharacter;
        Image hand = main.LeftHandImage;    // the hand shown at rest
        float reachY = 0;
        Scene.Key(KeyCode.Space);
        // For 15 frames the highest hand y is kept; it must reach the arrow's y to 2 decimals, and
        // the hand must end back at the class's rest position.
        for (int i = 0; i < 15; i++)
        {
            reachY = Math.Max(reachY, hand.transform.localPosition.y);
            Host.Step(Scene.Frame);
        }
        Assert.Equal(main.ArrowImage.transform.localPosition.y, reachY, 2);
        Assert.Equal(main.characterClass.HandLeftPositon, hand.transform.localPosition);

        Character target = Target(game, 100);
        // One punch takes 50: the target goes from 100 to 50.
        Hit();
        Assert.Equal(50, target.Heart.Value);

        // 1.5 seconds let the hand get ready again, and the target is set back to (0, 60), in
        // reach, before the Attack button punches.
        Scene.Run(1.5f);
        target.transform.localPosition = new Vector3(0, 60);
        Scene.Tap("Canvas/Action/Attack");
        Scene.Run(0.2f);
        // The second punch takes 50 to 0, which counts one knockout.
        Assert.Equal(0, target.Heart.Value);
        Assert.Equal(1, main.Achievement.Knockout);
    }

    [Fact]
    public void APunchTakesFiftyHealthAndAKnockoutShowsItsClipThenHidesTheFighter()
    {
        Game game = Play();
        Character main = game.MainCharacter;
        Character target = Target(game, 80);

        // 80 - 50 = 30, so the first punch gives no knockout and no experience.
        Punch();
        Assert.Equal(30, target.Heart.Value);
        Assert.Equal(TelvelixCharacterState.Walking, target.State);
        Assert.Equal(0, main.Achievement.Knockout);
        Assert.Equal(0, main.Exp.Value);

        // The second punch takes the remaining 30, so the target dies but stays active while its
        // knockout clip plays.
        target.transform.localPosition = new Vector3(0, 60);
        Hit();
        Assert.Equal(TelvelixCharacterState.Death, target.State);
        Assert.True(target.KnockoutAnimator.gameObject.activeSelf);
        Assert.True(target.gameObject.activeSelf);
        Assert.Equal(1, main.Achievement.Knockout);
        Assert.Equal(1, target.Achievement.Death);

        // Once a clip length has passed, the fighter is hidden.
        Scene.Run(Animator.ClipLength);
        Assert.False(target.gameObject.activeSelf);
    }

    [Fact]
    public void KnockoutsInARowCountTheComboAndAMissBreaksIt()
    {
        Game game = Play();
        Character main = game.MainCharacter;

        // The first knockout leaves Combo at 0; only a second knockout in a row makes it 1 and
        // shows "Combo x1", which hides after one clip length.
        Target(game, 50);
        Punch();
        Assert.Equal(0, main.Achievement.Combo);
        Assert.False(game.comboText.gameObject.activeSelf);

        Target(game, 50);
        Hit();
        Assert.Equal(1, main.Achievement.Combo);
        Assert.True(game.comboText.gameObject.activeSelf);
        Assert.Equal("Combo x1", game.comboText.text);
        Scene.Run(Animator.ClipLength);
        Assert.False(game.comboText.gameObject.activeSelf);
        // A further 0.2 seconds let the hand get ready for the next target.
        Scene.Run(0.2f);

        Target(game, 50);
        Punch();
        Assert.Equal(2, main.Achievement.Combo);
        // Three knockouts give a score of 3 and a combo of 2, shown as 3 and x2 on two lines.
        Assert.Equal("3\r\nx2", game.playScore.text);

        // After the miss, the next knockout does not extend the combo: comboChecker is back at 0
        // while knockouts reach 4.
        Punch(); // a miss: nothing in reach
        Target(game, 50);
        Punch();
        Assert.Equal(0, main.comboChecker);
        Assert.Equal(4, main.Achievement.Knockout);
    }

    [Fact]
    public void KnockoutGivesFivePlusTheLevelGapAndAFullBarLevelsUp()
    {
        Game game = Play();
        Character main = game.MainCharacter;
        Character target = Target(game, 50);
        // The gap is the target's level minus the main character's level 1, so a target at level 1
        // gives 5 experience.
        int gap = (int)target.Level - 1;

        Punch();
        Assert.Equal(5 + gap, main.Exp.Value);
        Assert.Equal("Lv1 (" + main.Exp.Percent + "%)", game.ExpBarText.text);
        Assert.Equal(1.2f, main.BodyImage.transform.parent.localScale.x, 3);

        // One point short of a full bar, so the next knockout levels up and 5 + gap - 1 is left
        // over; with gap 0 the new bar holds 4 of 20.
        main.Exp.Value = main.Exp.Max - 1;
        target = Target(game, 50);
        gap = (int)target.Level - 1;
        Punch();
        Assert.Equal(2, main.Level.Value);
        Assert.Equal(5 + gap - 1, main.Exp.Value);
        Assert.Equal(20, main.Exp.Max);
        Assert.StartsWith("Lv2 (", game.ExpBarText.text);
        Assert.Equal("Lv2. Me", main.NameText.text);
        Assert.Equal(1.4f, main.BodyImage.transform.parent.localScale.x, 3);
        // A maximum of 150 health is shown as 3 active hearts, one per 50.
        Assert.Equal(150, main.Heart.Max);
        Assert.Equal(3, main.HeartLayout.GetComponentsInChildren<TelvelixImage>(false).Length);
        Assert.Equal(78, main.ArrowImage.transform.localPosition.y);
    }

    [Fact]
    public void TopListRanksByKnockoutsThenFewerDeathsNewestFirstWithTheMainCharacterInGreen()
    {
        Game game = Play();
        Character main = game.MainCharacter;
        Character a = Target(game, 100, 500), b = Target(game, 100, 500), c = Target(game, 100, 500), d = Target(game, 100, 500);
        // Sets the knockout and death counts, then adds the fighter to the static top list.
        void Score(Character x, int knockouts, int deaths) { x.Achievement.Knockout = knockouts; x.Achievement.Death = deaths; Game.AddTopList(x); }
        Score(a, 2, 1);
        Score(b, 2, 0);
        Score(c, 3, 5);
        Score(d, 2, 0);
        Score(main, 2, 1);

        // c leads with 3 knockouts; among 2 knockouts, 0 deaths rank first with the newer d before
        // b, then 1 death with main before a.
        Assert.Equal(new[] { c, d, b, main, a }, Game.topListCharacter.ToArray());
        Host.Step(Scene.Frame);
        string[] names = game.topList_Names.text.Split("\r\n");
        // The main character's line, with rich-text tags stripped, reads " 4. Me" with a leading
        // space and carries #00FF00; the score column starts with c's 3.
        Assert.Equal(" 4. Me", RichTextPlain(names[3]));
        Assert.Contains("#00FF00", names[3]);
        Assert.Equal("5. " + a.PlayerName, names[4]);
        Assert.Equal("3", game.topList_Score.text.Split("\r\n")[0]);
    }

    [Fact]
    public void TopListFifthLineShowsTheMainCharacterRankWhenOutsideTheFirstFour()
    {
        Game game = Play();
        // Five targets with 1 to 5 knockouts push the main character, with none, to rank 6.
        for (int i = 1; i <= 5; i++)
        {
            Character c = Target(game, 100, 500);
            c.Achievement.Knockout = i;
            Game.AddTopList(c);
        }
        Host.Step(Scene.Frame);

        string[] names = game.topList_Names.text.Split("\r\n");
        // Six lines: four ranks, the main character's rank on the fifth line, and an empty string
        // after the last line break.
        Assert.Equal(6, names.Length);
        Assert.StartsWith("4. ", names[3]);
        Assert.Equal(" 6. Me", RichTextPlain(names[4]));
        Assert.Contains("#00FF00", names[4]);
        Assert.Equal("", names[5]);
    }

    [Fact]
    public void AFighterThatLeavesTheArenaFreesNoIdOfAnother()
    {
        Game game = Play();
        Character first = Target(game, 100), second = Target(game, 100, 120);
        // Destroying the first fighter and adding a third must not give the third the second's id,
        // and the id table must still map that id to the second.
        UnityEngine.Object.Destroy(first.gameObject);
        Host.Step(Scene.Frame);
        Character third = Target(game, 100, -60);
        Assert.NotEqual(second.Id, third.Id);
        Assert.Same(second, TelvelixGame.Characters.GetValue(second.Id));
    }

    // Job 4.
    [Fact]
    public void BotsWanderPursueAndPunchAndAKnockedOutBotHidesThenComesBack()
    {
        Game game = Scene.Start(bots: 2);
        Scene.Tap("Canvas/Home/Play");
        Character main = game.MainCharacter;
        Character chaser = Scene.Find("Canvas/Content/Bot1").GetComponent<Character>();
        Character walker = Scene.Find("Canvas/Content/Bot2").GetComponent<Character>();
        // The chase count is static: zero, as in a new process. The chaser is put near the main
        // character once its first second of cooldowns has passed.
        walker.transform.localPosition = new Vector3(600, 500);
        bool pursued = false;
        // The loop stops when the main character first loses health, or after 660 frames; at frame
        // 60 the chaser is moved next to it.
        for (int frame = 0; frame < 660 && main.Heart.Value == main.Heart.Max; frame++)
        {
            if (frame == 60) chaser.transform.localPosition = new Vector3(0, 100);
            Host.Step(Scene.Frame);
            pursued |= chaser.AI.State == AIState.Pursue && chaser.AI.TargetEnemy == main;
        }
        Assert.True(pursued);
        Assert.Equal(1, ChaseCount());
        // The chaser landed exactly one punch: the maximum minus 50.
        Assert.Equal(main.Heart.Max - 50, main.Heart.Value);
        Assert.NotEqual(new Vector3(600, 500), walker.transform.localPosition);

        // Zero health knocks the bot out on the next frame, starting its clip.
        chaser.Heart.Value = 0;
        Host.Step(Scene.Frame);
        Assert.True(chaser.KnockoutAnimator.gameObject.activeSelf);
        Scene.Run(Animator.ClipLength);
        Assert.False(chaser.gameObject.activeSelf);
        Assert.Equal(0, ChaseCount());   // a knocked-out chaser frees its slot
        // The bot stays hidden until 0.2 seconds before deathDelaySecond, then must come back
        // within 12 frames, walking, at full health, with its level in its name.
        Scene.Run(chaser.deathDelaySecond - 0.2f);
        Assert.False(chaser.gameObject.activeSelf);
        for (int frame = 0; frame < 12 && !chaser.gameObject.activeSelf; frame++) Host.Step(Scene.Frame);
        Assert.True(chaser.gameObject.activeSelf);
        Assert.Equal(TelvelixCharacterState.Walking, chaser.State);
        Assert.Equal(chaser.Heart.Max, chaser.Heart.Value);
        Assert.StartsWith("Lv" + chaser.Level + ". ", chaser.NameText.text);
    }

    // Job 5.
    [Fact]
    public void SkillButtonsRunEachSkillTypeAndLockForDurationPlusReuse()
    {
        Game game = Play();
        Character main = game.MainCharacter;
        for (int i = 0; i < game.SupportSkills.Length; i++)
        {
            SkillInfo skill = game.SupportSkills[i];
            // Skills alternate slots: even i uses slot 1 and odd i uses slot 2.
            int slot = i % 2 + 1;
            if (slot == 1) main.characterClass.Skill_1 = skill; else main.characterClass.Skill_2 = skill;
            Button button = (slot == 1 ? game.skillButton_1 : game.skillButton_2).GetComponent<Button>();
            GameObject timer = Scene.Find("Canvas/Action/Skill" + slot + "/timer");
            Character target = skill.Type == SkillType.DoubleHand ? Target(game, 100) : null;
            // Health 40 leaves room for a Heart skill; setting LastOtherAttackTime to now keeps
            // regeneration, which waits five seconds after the last hit, from changing the health
            // being checked.
            main.Heart.Value = 40;
            main.LastOtherAttackTime = Time.realtimeSinceStartup;

            Scene.Tap("Canvas/Action/Skill" + slot);
            Scene.Run(0.2f);
            Assert.False(button.enabled);
            Assert.True(timer.activeSelf);
            switch (skill.Type)
            {
                case SkillType.BigHand: Assert.Equal(skill.Value, main.LeftHandImage.transform.localScale.x); break;
                case SkillType.DoubleHand: Assert.Equal(0, target.Heart.Value); break;
                case SkillType.Heart:
                    Assert.Equal(40 + skill.Value, main.Heart.Value);
                    Assert.Equal(new[] { 1f, 0f }, new[] { HeartFill(main, 0), HeartFill(main, 1) });
                    break;
                case SkillType.Invisibility: Assert.False(main.CanOtherPlayerAttack); Assert.Equal(0.4f, main.BodyImage.color.a); break;
                // The speed is the base 120 times the skill value, with the run effect shown.
                case SkillType.MoveSpeed: Assert.Equal(120 * skill.Value, main.telvelixTransform.MoveSpeed); Assert.True(main.effectRunAnimator.gameObject.activeSelf); break;
                case SkillType.SkillSpeed: Assert.Equal(TelvelixCharacterState.Attacking, main.State); Assert.InRange(main.BuffSkillSpeed, 1, 5); break;
            }

            // After Duration every effect must be undone but the button stays locked until
            // Duration + ReuseAfterSecond; it is still locked 0.4 seconds before that.
            Scene.Run(skill.Duration);
            Assert.Equal(1, main.LeftHandImage.transform.localScale.x);
            Assert.True(main.CanOtherPlayerAttack);
            Assert.Equal(1, main.BodyImage.color.a);
            Assert.Equal(120, main.telvelixTransform.MoveSpeed);
            Assert.Equal(0, main.BuffSkillSpeed);
            Assert.False(button.enabled);

            Scene.Run(skill.ReuseAfterSecond - 0.4f);
            Assert.False(button.enabled);
            Scene.Run(0.4f);
            Assert.True(button.enabled);
            Assert.False(timer.activeSelf);
        }
    }

    [Fact]
    public void HealthRegeneratesFiveSecondsAfterTheLastHitAndHeartsShowHealth()
    {
        Game game = Play();
        Character main = game.MainCharacter;
        Character puncher = Target(game, 100, -60);
        // The puncher at (0, -60) hits the main character: 100 to 50, with the first heart full
        // and the second empty.
        puncher.Attack();
        Scene.Run(0.2f);
        Assert.Equal(50, main.Heart.Value);
        Assert.Equal(new[] { 1f, 0f }, new[] { HeartFill(main, 0), HeartFill(main, 1) });

        // 0.2 + 4.6 = 4.8 seconds after the hit there is no regeneration yet; by 6.2 seconds it
        // has started.
        Scene.Run(4.6f);
        Assert.Equal(50, main.Heart.Value);
        Scene.Run(1.4f);
        Assert.True(main.Heart.Value > 50);
        // The second heart's fill is the health above 50 divided by 50; for example, 60 health
        // gives 0.2.
        Assert.Equal((main.Heart.Value - 50) / 50, HeartFill(main, 1), 3);
    }

    // Job 13.
    [Fact]
    public void ASmileFromTheDialogShowsForFiveSecondsAndBotsShowRandomSmiles()
    {
        Game game = Scene.Start(bots: 1);
        Scene.Tap("Canvas/Home/Play");
        Character main = game.MainCharacter;
        Scene.Tap("Canvas/Action/Smile");
        Assert.True(game.dlgSmile.IsShowing);
        Scene.Tap("Canvas/Dialogs/Smile/laugh");
        Assert.False(game.dlgSmile.IsShowing);
        Assert.True(main.smileImage.gameObject.activeSelf);
        Assert.Equal("laugh", main.smileImage.sprite.name);
        // The chosen smile is still shown at 4.8 seconds and hidden by 5.1.
        Scene.Run(4.8f);
        Assert.True(main.smileImage.gameObject.activeSelf);
        Scene.Run(0.3f);
        Assert.False(main.smileImage.gameObject.activeSelf);

        Image botSmile = Scene.Find("Canvas/Content/Bot1").GetComponent<Character>().smileImage;
        float t = 0;
        // First waits up to 6 seconds for any bot smile already shown to end, then up to 36
        // seconds in total for a new one, which must be one of the three smiles and last about 5
        // seconds.
        for (; t < 6 && botSmile.gameObject.activeSelf; t += Scene.Frame) Host.Step(Scene.Frame);
        for (; t < 36 && !botSmile.gameObject.activeSelf; t += Scene.Frame) Host.Step(Scene.Frame);
        Assert.True(botSmile.gameObject.activeSelf);
        Assert.Contains(botSmile.sprite.name, new[] { "angry", "laugh", "smile" });
        float shown = 0;
        for (; shown < 6 && botSmile.gameObject.activeSelf; shown += Scene.Frame) Host.Step(Scene.Frame);
        Assert.InRange(shown, 4.9f, 5.1f);
    }

    static int ChaseCount()
    {
        // Reads the private static purseMainCount of AICharacter, the number of bots chasing the
        // main character.
        return (int)typeof(AICharacter).GetField("purseMainCount", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
    }

    static string RichTextPlain(string s)
    {
        // Removes everything from each < to the next >, so "<b>x</b>" gives "x".
        return System.Text.RegularExpressions.Regex.Replace(s, "<[^>]*>", "");
    }
}
