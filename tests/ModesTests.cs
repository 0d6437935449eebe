/*
 * Plays the offline modes end to end through the running game. Each test starts the shared
 * GameHarness and walks from the Start or Main menu by simulated key presses, then checks the menu
 * stack, the scene and the fight engine. Run advances frames by invoking the game's non-public
 * DoUpdate through reflection, and Field reads private fields for assertions. ToMainMenu, Choose
 * and PickFighter are called in that order to reach character select, and FinishFight then decides
 * each round by zeroing one fighter's health. The tests share static state (Game1.Menus,
 * Game1.Scene, FightEngine.Instance), so each one first returns to the Main menu.
 */
using System.Reflection;
using Microsoft.Xna.Framework.Input;
using AvatarFighter;
using Menus;
using MovieClips;
using MyFightEngine;
using Xunit;

// The offline modes (arcade, versus, training), played from the menus with the keyboard.
public class ModesTests
{
    /// <summary>
    /// Reads a field by name from the object's runtime type upward, because GetField with these
    /// flags does not return private fields declared on a base class. The most-derived match wins,
    /// a missing name throws MissingFieldException, and the cast throws if the field is not a T.
    /// </summary>
    static T Field<T>(object o, string name)
    {
        for (System.Type t = o.GetType(); t != null; t = t.BaseType)
        {
            FieldInfo f = t.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (f != null) return (T)f.GetValue(o);
        }
        throw new System.MissingFieldException(name);
    }

    /// <summary>
    /// Looked up once and reused by Run for every frame that is not a full harness step.
    /// </summary>
    static readonly MethodInfo doUpdate = typeof(Microsoft.Xna.Framework.Game).GetMethod("DoUpdate", BindingFlags.Instance | BindingFlags.NonPublic);

    // steps until done() holds, drawing only every 30th frame (drawing is slow under Xvfb)
    static bool Run(System.Func<bool> done, int maxFrames)
    {
        // One GameTime is shared by all frames: elapsed time is always Game1.FRAMETIME and total
        // time stays zero.
        Microsoft.Xna.Framework.GameTime t = new Microsoft.Xna.Framework.GameTime(System.TimeSpan.Zero, Game1.FRAMETIME);
        // done() is checked before every frame and once more on return, so the result is false
        // only if maxFrames frames ran without it holding. Frames 29, 59, 89 and so on take the
        // full GameHarness.Step.
        for (int i = 0; i < maxFrames && !done(); i++)
        {
            if (i % 30 == 29)
                GameHarness.Step();
            else
                doUpdate.Invoke(GameHarness.Game, new object[] { t });
        }
        return done();
    }

    /// <summary>
    /// Null when the stack is empty or its last entry is not a Menu.
    /// </summary>
    static Menu Top { get { return Game1.Menus.Count > 0 ? Game1.Menus[Game1.Menus.Count - 1] as Menu : null; } }

    static void ToMainMenu()
    {
        GameHarness.Start();
        // Keyboard input goes to player one, since another test may have moved it to player two or
        // three.
        MyInput.Input.keyInputPlayer = Microsoft.Xna.Framework.PlayerIndex.One;
        // With nobody signed in, the game is walked from the Start menu by Enter then Z. Otherwise
        // the scene is cleared and the stack is replaced with a new MainMenu, unless one is
        // already on top.
        if (Game1.Player == null)
        {
            Assert.True(Run(() => Top is StartMenu, 60 * 30));
            GameHarness.Press(Keys.Enter);
            GameHarness.Step(15);
            GameHarness.Press(Keys.Z);
        }
        else if (!(Top is MainMenu))
        {
            Game1.Scene.Clear();
            Game1.Menus.replaceChildren(new MainMenu());
        }
        // Checks the exact type, so a menu derived from MainMenu does not count.
        Assert.True(Run(() => Top != null && Top.GetType() == typeof(MainMenu), 600));
        GameHarness.Step(30);
    }

    // moves the cursor of the top menu down to the item and presses A
    static void Choose(string item)
    {
        // At most ten Down presses. If the item is absent or further away, the next assertion
        // fails instead of looping forever. Top must not be null here.
        for (int i = 0; i < 10 && Top.SelectedItem.text != item; i++)
            GameHarness.Press(Keys.Down);
        Assert.Equal(item, Top.SelectedItem.text);
        GameHarness.Press(Keys.Z);
    }

    /// <summary>
    /// With no cursor keys, whichever fighter the cursor starts on is picked. Each key gets 15
    /// frames before the next, after a 70-frame wait for the character menu.
    /// </summary>
    static void PickFighter(bool training, params Keys[] cursor)
    {
        ToMainMenu();
        if (training)
            Choose("TRAINING");
        else
        {
            Choose("OFFLINE MODE");
            GameHarness.Step(20);
            Choose("ARCADE");
        }
        Assert.True(Run(() => Top is CharacterMenu, 120));
        GameHarness.Step(70);
        foreach (Keys k in cursor)
        {
            GameHarness.Press(k);
            GameHarness.Step(15);
        }
        GameHarness.Press(Keys.Z);
    }

    // ends the fight by the engine's own rule: the loser's health runs out each round
    static void FinishFight(int loser)
    {
        // The engine is captured once, and the loop runs until the game stops fighting. Each pass
        // waits up to 600 frames for the Fighting state, zeroes the loser's health and gives the
        // engine one step to see it.
        FightEngine e = FightEngine.Instance;
        SingleGame g = Arcade;
        while (g.fighting)
        {
            Assert.True(Run(() => e.gameState == FightState.Fighting || !g.fighting, 60 * 10));
            if (g.fighting)
                e.avatars[loser].Health = 0;
            GameHarness.Step();
        }
    }

    /// <summary>
    /// Null when the scene is empty or its first entry is not a SingleGame. VersusGame passes the
    /// same cast, as the versus test relies on.
    /// </summary>
    static SingleGame Arcade { get { return Game1.Scene.Count > 0 ? Game1.Scene[0] as SingleGame : null; } }

    static bool Fighting { get { return Arcade != null && Arcade.fighting; } }

    [Fact]
    public void ArcadeWinGoesToNextOpponentAndLossEndsTheRun()
    {
        // Down, Down, Right moves the character cursor before Z confirms.
        PickFighter(false, Keys.Down, Keys.Down, Keys.Right);
        Assert.True(Run(() => Arcade != null, 200));
        SingleGame game = Arcade;
        Character p1 = Field<Character>(game, "p1Fighter");
        // A Random pick must already be resolved to a concrete character.
        Assert.NotEqual(CharacterType.Random, p1.type);
        Assert.True(!Game1.isTrial || System.Array.IndexOf(CharacterMenu.TRIAL_CHARS, p1.type) >= 0);
        Assert.Equal(FightEngine.CharacterName(p1.type, Game1.Player), p1.name);
        Assert.DoesNotContain(p1.type, game.opponents);
        Assert.Equal(FightEngine.CharacterName(game.opponents[0]), Field<Character>(game, "p2Fighter").name);
        // Abe may appear only as the last opponent.
        Assert.DoesNotContain(CharacterType.Abe, game.opponents.GetRange(0, game.opponents.Count - 1));

        Assert.True(Run(() => Fighting, 60 * 5));
        XboxAvatar fighter = FightEngine.Instance.avatars[0].xboxAvatar;
        // The animation position must move within five frames, showing the fighter is animated.
        System.TimeSpan shown = fighter.customAnimations[0].CurrentPosition;
        GameHarness.Step(5);
        Assert.NotEqual(shown, fighter.customAnimations[0].CurrentPosition);
        // The player wins: round becomes 1, the fight stops, the second opponent is loaded and
        // difficulty is raised above 0.
        FinishFight(1);
        Assert.Equal(1, game.round);
        Assert.False(game.fighting);
        Assert.Equal(game.opponents[1], Field<Character>(game, "p2Fighter").type);
        Assert.True(SingleGame.difficulty > 0);

        Assert.True(Run(() => Fighting, 60 * 5));
        // A loss leaves round at 1, ends the run and empties the scene.
        FinishFight(0);
        Assert.Equal(1, game.round);
        Assert.True(Run(() => Top is MainMenu, 60 * 6));
        Assert.Equal(0, Game1.Scene.Count);
    }

    [Fact]
    public void ArcadeEndingRollsAfterTheLastOpponentThenMainMenu()
    {
        PickFighter(false);
        Assert.True(Run(() => Arcade != null, 200));
        SingleGame game = Arcade;
        // Jumps straight to the last opponent by setting round, instead of winning every fight.
        game.round = game.opponents.Count - 1;
        Assert.True(Run(() => Fighting, 60 * 5));
        FinishFight(1);
        Ending ending = Assert.IsType<Ending>(game[0]);
        // Z is held down rather than pressed, and it is released before the assertion so a timeout
        // does not leave it held for later tests.
        GameHarness.KeysDown.Add(Keys.Z);
        bool done = Run(() => Top is MainMenu, 60 * 60);
        GameHarness.KeysDown.Remove(Keys.Z);
        Assert.True(done);
        Assert.True(ending.finished);
        Assert.Equal(0, Game1.Scene.Count);
    }

    [Fact]
    public void VersusSecondPlayerJoinsBothPickFightAndCharacterSelectsComeBack()
    {
        ToMainMenu();
        Choose("OFFLINE MODE");
        GameHarness.Step(20);
        Choose("VERSUS");
        Assert.True(Run(() => Game1.Menus.Count == 2, 120));
        // When the join menu appears, the keyboard acts as player two and Enter joins, which turns
        // the second menu into the versus character menu.
        if (Game1.Menus[1] is P2JoinMenu)
        {
            MyInput.Input.keyInputPlayer = Microsoft.Xna.Framework.PlayerIndex.Two;
            GameHarness.Press(Keys.Enter);
            Assert.IsType<VSCharacterMenu>(Game1.Menus[1]);
        }
        GameHarness.Step(70);
        // Player two picks with Left and Z, and player one then confirms with Z.
        MyInput.Input.keyInputPlayer = Game1.Player2.Input.playerIndex;
        GameHarness.Press(Keys.Left);
        GameHarness.Press(Keys.Z);
        MyInput.Input.keyInputPlayer = Microsoft.Xna.Framework.PlayerIndex.One;
        GameHarness.Press(Keys.Z);
        Assert.True(Run(() => Arcade is VersusGame, 200));
        Assert.True(Run(() => Fighting, 60 * 5));
        // The second avatar is human-controlled and bound to Game1.Player2.
        Assert.False(FightEngine.Instance.avatars[1].cpu);
        Assert.Same(Game1.Player2, FightEngine.Instance.avatars[1].player);
        // Player two wins, and the game returns to the two-menu character select with playerNum at
        // 2, without any scene left.
        FinishFight(0);
        Assert.Equal(0, Game1.Scene.Count);
        Assert.Equal(2, Game1.Menus.Count);
        Assert.Equal(2, ((VSCharacterMenu)Game1.Menus[1]).playerNum);
        GameHarness.Step(70);
        GameHarness.Press(Keys.X);
        Assert.True(Run(() => Top is MainMenu, 120));
    }

    [Fact]
    public void TrainingPracticeMenuDoesWhatItSays()
    {
        // Saved because training turns the round time limit off, and character select must put it
        // back.
        bool timeLimit = FightEngine.ROUNDTIMELIMIT;
        PickFighter(true);
        Assert.True(Run(() => Top is TutorialMenu, 200));
        TutorialGame game = Assert.IsType<TutorialGame>(Game1.Scene[0]);
        Assert.True(game.fighting);
        Assert.False(FightEngine.ROUNDTIMELIMIT);
        GameHarness.Step(15);

        Choose("BLOCKING");
        // BLOCKING closes every menu and leaves the opponent's AI on.
        Assert.Equal(0, Game1.Menus.Count);
        Assert.False(FightEngine.Instance.avatars[1].ai.disabled);
        FightEngine first = FightEngine.Instance;
        // While the first engine is still current and fighting, player one is knocked out each
        // frame. The wait passes only once a different, non-null engine instance is current.
        Assert.True(Run(() =>
        {
            if (FightEngine.Instance == first && first.gameState == FightState.Fighting)
                first.avatars[0].Health = 0;
            return FightEngine.Instance != first && FightEngine.Instance != null;
        }, 60 * 30));
        Assert.True(game.fighting);
        GameHarness.Step(10);
        // Enter reopens the training menu as the only menu.
        GameHarness.Press(Keys.Enter);
        Assert.IsType<TutorialMenu>(Top);
        Assert.Single(Game1.Menus);
        GameHarness.Step(15);

        Choose("SPECIAL MOVES");
        Assert.Equal(TutorialGame.TutorialState.SpecialMoves, game.tutorialState);
        // Special moves turn the opponent's AI off.
        Assert.True(FightEngine.Instance.avatars[1].ai.disabled);
        GameHarness.Press(Keys.Enter);
        // Practice, set directly, clears the menus and the info text and turns the AI back on.
        game.ChangeTutorialState(TutorialGame.TutorialState.Practice);
        Assert.Equal(0, Game1.Menus.Count);
        Assert.Null(Field<string[]>(game, "info"));
        Assert.False(FightEngine.Instance.avatars[1].ai.disabled);
        GameHarness.Press(Keys.Enter);
        GameHarness.Step(15);

        Choose("MOVE LIST");
        Assert.IsType<MoveListMenu>(Top);
        GameHarness.Step(15);
        GameHarness.Press(Keys.X);
        Assert.IsType<TutorialMenu>(Top);
        GameHarness.Step(15);

        // CHARACTER SELECT tears down the scene and engine and restores the saved time-limit
        // setting.
        Choose("CHARACTER SELECT");
        Assert.IsType<CharacterMenu>(Top);
        Assert.Equal(0, Game1.Scene.Count);
        Assert.Null(FightEngine.Instance);
        Assert.Equal(timeLimit, FightEngine.ROUNDTIMELIMIT);
        GameHarness.Step(70);
        GameHarness.Press(Keys.Z);
        Assert.True(Run(() => Top is TutorialMenu, 200));
        GameHarness.Step(15);
        Choose("QUIT TO MENU");
        Assert.Equal(typeof(MainMenu), Top.GetType());
        Assert.Equal(0, Game1.Scene.Count);
    }

    [Fact]
    public void CharacterSelectCursorLockedFighterCustomizeAndBack()
    {
        ToMainMenu();
        Choose("TRAINING");
        Assert.True(Run(() => Top is CharacterMenu, 120));
        CharacterMenu menu = (CharacterMenu)Top;
        GameHarness.Step(70);
        GameHarness.Press(Keys.Right);
        // Right moves from the first slot to index 1.
        Assert.Equal(1, menu.selectedIndex);
        // In trial, index 1 is locked: Z opens the buy menu without making a selection. After 130
        // frames, Down then Z closes it.
        if (Game1.isTrial)
        {
            GameHarness.Press(Keys.Z);
            Assert.NotNull(Game1.buyMenu);
            Assert.False(menu.selectionMade);
            GameHarness.Step(130);
            GameHarness.Press(Keys.Down);
            GameHarness.Press(Keys.Z);
            Assert.True(Run(() => Game1.buyMenu == null, 120));
            GameHarness.Step(15);
        }
        GameHarness.Press(Keys.Down);
        GameHarness.Step(15);
        GameHarness.Press(Keys.Down);
        // The Custom slot's grid index equals the enum value of CharacterType.Custom.
        Assert.Equal((int)CharacterType.Custom, menu.selectedIndex);

        GameHarness.Press(Keys.A);
        Assert.IsType<CustomizeMenu>(Top);
        GameHarness.Step(15);
        int specialA = Game1.Player.specialA;
        // Steps specialA by one without wrapping: from 0 it goes right to 1, otherwise left, so 3
        // becomes 2.
        GameHarness.Press(specialA == 0 ? Keys.Right : Keys.Left);
        Assert.Equal(specialA == 0 ? 1 : specialA - 1, Game1.Player.specialA);
        GameHarness.Press(Keys.A);
        // A must leave the two special moves different.
        Assert.NotEqual(Game1.Player.specialA, Game1.Player.specialB);
        GameHarness.Press(Keys.X);
        Assert.Same(menu, Top);
        // Backing out with X returns to the same character menu and copies specialA into the saved
        // settings.
        Assert.Equal(Game1.Player.specialA, Game1.MainPlayerSettings.specialA);

        GameHarness.Step(15);
        GameHarness.Press(Keys.X);
        Assert.True(Run(() => Top is MainMenu, 120));
    }
}
