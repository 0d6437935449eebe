/*
 * Exercises the fight engine by setting button flags on two players and running Update one frame
 * at a time. The constructor starts the shared game harness and sets the static round count and
 * time limit. Each test builds its engine through Fight or directly, and Dispose restores the
 * statics the tests overwrite. Step copies each player's Input into PrevInput after every Update.
 * Hold replaces a player's whole button state. So a button stays held until the next Hold, and a
 * press only changes anything once a following Step runs.
 */
using System;
using Microsoft.Xna.Framework;
using AvatarFighter;
using MyFightEngine;
using MyInput;
using Xunit;

// The fight engine driven through its players' input, one 1/60 s frame at a time.
public class FightTests : IDisposable
{
    /// <summary>
    /// Records the engine's call to Quit so a test can check that leaving the fight hands control
    /// back to the owner.
    /// </summary>
    class Owner : MovieClips.GameInstance
    {
        public bool quit;
        public override void Quit() { quit = true; }
    }

    /// <summary>
    /// The total time is zero and the elapsed time is Game1.FRAMETIME, so each Update advances the
    /// fight by exactly one frame.
    /// </summary>
    static readonly GameTime frame = new GameTime(TimeSpan.Zero, Game1.FRAMETIME);
    Player p1 = new Player { playerNum = 1 }, p2 = new Player { playerNum = 2 };
    Owner owner = new Owner();
    FightEngine e;
    /// <summary>
    /// Captured before any test replaces Game1.Player or Game1.Player2, so Dispose can put the
    /// originals back.
    /// </summary>
    Player[] saved = { Game1.Player, Game1.Player2 };

    public FightTests()
    {
        GameHarness.Start();
        // The rounds test depends on this count: with one round won by each fighter, the match
        // goes on to a third round instead of ending.
        FightEngine.NUM_ROUNDS = 2;
        // Lets roundTime running out end a round, which the rounds test triggers by setting
        // roundTime near zero.
        FightEngine.ROUNDTIMELIMIT = true;
    }

    public void Dispose()
    {
        if (e != null)
            e.DisposeAll();
        // netPlayers is static, so leaving it set would hand these test players to any engine
        // built later.
        FightEngine.netPlayers = null;
        Game1.Player = saved[0];
        Game1.Player2 = saved[1];
    }

    // a fight between two players, as the net fight builds it (avatars from netPlayers, no pause)
    FightEngine Fight(CharacterType a = CharacterType.Abe, CharacterType b = CharacterType.Abe)
    {
        FightEngine.netPlayers = new Player[] { p1, p2 };
        e = new FightEngine(2, new Character { type = a }, new Character { type = b }, owner);
        // 130 frames covers the round's opening before control is given; the assertion fails the
        // test if the fight has not reached Fighting by then.
        Step(e, 130);
        Assert.Equal(FightState.Fighting, e.gameState);
        return e;
    }

    void Step(FightEngine f, int n = 1)
    {
        for (int i = 0; i < n; i++)
        {
            f.Update(frame);
            // After this copy, the next Update sees the previous frame's buttons in PrevInput, so
            // it can tell a fresh press from a held one.
            p1.PrevInput.CopyFrom(p1.Input);
            p2.PrevInput.CopyFrom(p2.Input);
        }
    }

    void Hold(Player p, params int[] buttons)
    {
        // Every button is cleared first, so Hold with no buttons releases everything.
        Array.Clear(p.Input.buttons, 0, p.Input.buttons.Length);
        foreach (int b in buttons)
            p.Input.buttons[b] = true;
    }

    void Close()
    {
        // 120 units apart, which the hit and throw tests show is within reach of a normal attack.
        e.avatars[0]._position.X = -60;
        e.avatars[1]._position.X = 60;
    }

    [Fact]
    public void AHitTakesHealth()
    {
        Fight();
        Close();
        Hold(p1, p1.HP);
        Step(e, 2);
        Hold(p1);
        Step(e, 20);
        Assert.True(e.avatars[1].Health < 100);
        Assert.Equal(100, e.avatars[0].Health);
    }

    [Fact]
    public void HoldingBackBlocksHighButNotLow()
    {
        Fight();
        Close();
        // p2 stands to the right of p1, so holding RIGHT means holding away from the attacker.
        Hold(p2, Input.RIGHT);
        Hold(p1, p1.LP);
        Step(e, 3);
        Assert.True(e.avatars[0].animation.blocked);
        Assert.Equal(AnimationType.Block_High, e.avatars[1].AnimationType);
        Hold(p1);
        Step(e, 20);
        Assert.Equal(100, e.avatars[1].Health);

        // A crouching kick is a low attack, so the standing block from p2 still holding RIGHT does
        // not stop it.
        Hold(p1, Input.DOWN, p1.LK);
        Step(e, 2);
        Hold(p1);
        Step(e, 20);
        Assert.True(e.avatars[1].Health < 100);
    }

    [Fact]
    public void QuarterCircleForwardPunchThrowsAFireball()
    {
        Fight();
        // Each direction is held for three frames to give the D, DR, R sequence; RIGHT is forward
        // for p1, who starts on the left.
        Hold(p1, Input.DOWN);
        Step(e, 3);
        Hold(p1, Input.DOWN, Input.RIGHT);
        Step(e, 3);
        Hold(p1, Input.RIGHT, p1.HP);
        Step(e, 1);
        Assert.Equal(AnimationType.Special_Fireball, e.avatars[0].AnimationType);
        Hold(p1);
        Step(e, 10);
        Assert.Single(e.fireballs);
        // The new fireball is registered as the opponent's incoming fireball.
        Assert.Same(e.fireballs[0], e.avatars[1].EnemyFireball);
        Assert.Equal("D DR R + P", SpecialMove.moves[(int)SpecialMoves.Fireball].InputString());
    }

    // D DF F D DF F + punch, forward being toward the enemy
    void Ultimate(Player p, int forward)
    {
        // Six stages of three frames each, then forward plus punch for a single frame.
        foreach (int[] s in new[] { new[] { Input.DOWN }, new[] { Input.DOWN, forward }, new[] { forward }, new[] { Input.DOWN }, new[] { Input.DOWN, forward }, new[] { forward } })
        {
            Hold(p, s);
            Step(e, 3);
        }
        Hold(p, forward, p.HP);
        Step(e, 1);
        Hold(p);
    }

    [Fact]
    public void GroundStompHitsAFighterOnTheGroundButNotOneWhoseInvincibleRuns()
    {
        Fight(CharacterType.Punk, CharacterType.Alien);
        // Both fighters get their ultimate immediately, without waiting out the cooldown.
        e.avatars[0].ultCooldown = e.avatars[1].ultCooldown = 0;
        Ultimate(p2, Input.LEFT);
        Assert.Equal(AnimationType.Ultimate_Alien, e.avatars[1].AnimationType);
        Step(e, 20);
        Ultimate(p1, Input.RIGHT);
        Assert.Equal(AnimationType.Ultimate_Stomp, e.avatars[0].AnimationType);
        Step(e, 40);
        // The Alien's ultimate leaves it invincible, so the Stomp that follows does no damage; the
        // second round of the test clears invincible to show the Stomp then lands.
        Assert.Equal(100, e.avatars[1].Health);

        e.avatars[1].invincible = 0;
        e.avatars[0].ultCooldown = 0;
        Ultimate(p1, Input.RIGHT);
        Step(e, 40);
        Assert.True(e.avatars[1].Health < 100);
    }

    [Fact]
    public void AThrowIsEscapedWithLightPunchAndKick()
    {
        Fight();
        Close();
        // Light punch and kick together at close range make a throw.
        Hold(p1, p1.LP, p1.LK);
        Step(e, 3);
        Assert.Equal(AnimationType.Hit_Thrown, e.avatars[1].AnimationType);
        // p2 pressing the same pair while being thrown turns the throw into DeflectedThrow, and p2
        // takes no damage.
        Hold(p2, p2.LP, p2.LK);
        Step(e, 1);
        Assert.Equal(AnimationType.DeflectedThrow, e.avatars[1].AnimationType);
        Hold(p1);
        Hold(p2);
        Step(e, 30);
        Assert.Equal(100, e.avatars[1].Health);

        Step(e, 60);
        Close();
        Hold(p1, p1.LP, p1.LK);
        Step(e, 3);
        Hold(p1);
        Step(e, 120);
        // A throw that is not escaped takes 12 health: 100 drops to 88.
        Assert.Equal(88, e.avatars[1].Health);
    }

    [Fact]
    public void RoundsEndByKnockOutOrTimeAndTheMatchGoesToTheRoundsWinner()
    {
        Fight();
        e.avatars[1].Health = 0;
        // A knockout ends the round within one frame and credits wins[0].
        Step(e, 1);
        Assert.Equal(FightState.EndRound, e.gameState);
        Assert.Equal(1, e.wins[0]);
        // Four seconds of end-of-round time plus the 130-frame opening of the next round.
        Step(e, 60 * 4 + 130);
        Assert.Equal(FightState.Fighting, e.gameState);
        Assert.Equal(2, e.round);

        e.avatars[0].Health = 40;
        // On time-out, the fighter with more health wins the round: avatars[1] at 100 beats
        // avatars[0] at 40.
        e.roundTime = 0.01f;
        Step(e, 1);
        Assert.Equal(1, e.wins[1]);
        Step(e, 60 * 4 + 130);
        e.avatars[1].Health = 0;
        // A second win for player one at one win each ends the match; playerWon counts from 1.
        Step(e, 60 * 4 + 5);
        Assert.Equal(FightState.FightOver, e.gameState);
        Assert.Equal(1, e.playerWon);
    }

    [Fact]
    public void ACopyOfTheFightReplaysTheSameAndCanBeLoadedBack()
    {
        Fight(CharacterType.Abe, CharacterType.Boxer);
        Close();
        // Both copies are taken from the same state: copy replays the script, and snapshot stays
        // untouched for the restore at the end.
        FightEngine copy = new FightEngine(e), snapshot = new FightEngine(e);
        int[][] script = { new[] { p1.HP }, new int[0], new[] { Input.DOWN }, new[] { Input.DOWN, Input.RIGHT }, new[] { Input.RIGHT, p1.LP }, new int[0], new[] { Input.UP } };
        foreach (FightEngine f in new[] { e, copy })
        {
            Hold(p1);
            // The first run leaves buttons held, so input and PrevInput are reset to ensure both
            // runs start from the same state.
            p1.PrevInput.CopyFrom(p1.Input);
            foreach (int[] s in script)
            {
                Hold(p1, s);
                Step(f, 8);
            }
        }
        for (int i = 0; i < 2; i++)
        {
            Assert.Equal(e.avatars[i].Position, copy.avatars[i].Position);
            Assert.Equal(e.avatars[i].Health, copy.avatars[i].Health);
            Assert.True(e.avatars[i].animation.EqualCheck(copy.avatars[i].animation));
        }
        Assert.True(e.avatars[1].Health < 100);
        // CopyFrom brings back the snapshot's health, yet each avatar's xboxAvatar still points to
        // e's own avatar rather than the snapshot's.
        e.CopyFrom(snapshot);
        Assert.Equal(100, e.avatars[1].Health);
        Assert.Same(e.avatars[0], e.avatars[0].xboxAvatar.avatar);
    }

    [Fact]
    public void TheCpuFightsAMatchToItsEnd()
    {
        Game1.Player = p1;
        Game1.Player2 = p2;
        Game1.Menus.Clear();
        MovieClips.SingleGame.difficulty = 5;
        // Mode 0 with both players set gives two CPU fighters; the loop allows up to 600 seconds
        // of frames.
        e = new FightEngine(0, new Character { type = CharacterType.Alien }, new Character { type = CharacterType.Boxer }, owner);
        Assert.True(e.avatars[0].cpu && e.avatars[1].cpu);
        for (int i = 0; i < 60 * 600 && e.gameState != FightState.FightOver; i++)
            e.Update(frame);
        Assert.Equal(FightState.FightOver, e.gameState);
        // The winner is whoever has more round wins, numbered from 1.
        Assert.Equal(e.wins[0] > e.wins[1] ? 1 : 2, e.playerWon);
    }

    [Fact]
    public void StartPausesTheFightAndQuitGoesBackToTheOwner()
    {
        Game1.Player = p1;
        Game1.Player2 = p2;
        Game1.Menus.Clear();
        // In mode 1, START opens a PauseMenu at the top of Game1.Menus.
        e = new FightEngine(1, new Character { type = CharacterType.Li }, new Character { type = CharacterType.Jill }, owner);
        Hold(p1, Input.START);
        Step(e, 1);
        Assert.IsType<Menus.PauseMenu>(Game1.Menus[0]);
        float t = e.stateTimer;
        Step(e, 10);
        // stateTimer does not move over ten frames, which shows the fight is frozen while paused.
        Assert.Equal(t, e.stateTimer);
        Game1.Menus.Clear();
        e.ChangeState(FightState.Quit);
        Assert.True(owner.quit);
    }
}
