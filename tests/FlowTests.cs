/*
 * Checks the menu flow by running the real game loop through GameHarness, pressing keys for the
 * keyboard player and reading the top of Game1.Menus. FreshMainMenu signs that player in through
 * the Start menu only the first time in the process, then resets the buy overlay, the scene and
 * the menu stack to a new MainMenu. Most tests start from there and use Z to choose and X to go
 * back, as their assertions show. Tests that change persistent settings or static flags put them
 * back before they end.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using AvatarFighter;
using Menus;
using MyFightEngine;
using Xunit;

// The menus driven from the keyboard player (Input.keyInputPlayer), through the game's own MyInput.Input.
public class FlowTests
{
    static T Top<T>() where T : class
    {
        // Returns null both when no menu is shown and when the top menu is not a T.
        return Game1.Menus.Count > 0 ? Game1.Menus[0] as T : null;
    }

    static void Press(Keys k, int times = 1)
    {
        for (int i = 0; i < times; i++)
            GameHarness.Press(k);
    }

    // Signs the keyboard player in through the Start menu once, then shows a fresh Main menu.
    static MainMenu FreshMainMenu()
    {
        GameHarness.Start();
        if (Game1.Player == null)
        {
            // Allows up to fifteen seconds of frames for the Start menu to appear after startup.
            Assert.True(GameHarness.StepUntil(() => Top<StartMenu>() != null, 60 * 15));
            GameHarness.Step(15);
            GameHarness.Press(Keys.Enter);
            Assert.True(GameHarness.StepUntil(() => Top<MainMenu>() != null, 300));
        }
        // Whatever the previous test left on screen is dropped, so each test starts at a fresh
        // MainMenu.
        Game1.buyMenu = null;
        Game1.Scene.Clear();
        Game1.Menus.replaceChildren(new MainMenu());
        GameHarness.Step(15);
        return Top<MainMenu>();
    }

    static OptionsMenu Options()
    {
        FreshMainMenu();
        // Options is the fifth item of the main menu, index 4.
        Press(Keys.Down, 4);
        Press(Keys.Z);
        GameHarness.Step(15);
        return Top<OptionsMenu>();
    }

    [Fact]
    public void MainMenuMovesOpensItsItemsAndGoesBackToStart()
    {
        MainMenu m = FreshMainMenu();
        // Index 2 of the main menu opens the CharacterMenu; index 0 opens OfflineMenu.
        Press(Keys.Down, 2);
        Assert.Equal(2, m.selectedIndex);
        Press(Keys.Z);
        Assert.IsType<CharacterMenu>(Top<Menu>());
        FreshMainMenu();
        Press(Keys.Z);
        Assert.IsType<OfflineMenu>(Top<Menu>());
        GameHarness.Step(15);
        Press(Keys.X);
        Assert.IsType<MainMenu>(Top<Menu>());
        GameHarness.Step(15);
        // X on the main menu leaves it for the StartMenu; the FreshMainMenu call that follows
        // brings the main menu back for later tests.
        Press(Keys.X);
        Assert.IsType<StartMenu>(Top<Menu>());
        FreshMainMenu();
    }

    [Fact]
    public void OptionsChangeWithLeftAndRightRollCreditsAndGoBack()
    {
        OptionsMenu o = Options();
        Assert.NotNull(o);
        bool music = Game1.musicEnabled, time = FightEngine.ROUNDTIMELIMIT;
        Press(Keys.Down);
        // The second options item sets the round count; each Right or Left moves it by one.
        Press(Keys.Right, 2);
        Assert.Equal(3, FightEngine.NUM_ROUNDS);
        Press(Keys.Left);
        Assert.Equal(2, FightEngine.NUM_ROUNDS);
        Press(Keys.Down);
        Press(Keys.Right);
        // The music item toggles on each press, and the Left that follows switches it back.
        Assert.Equal(!music, Game1.musicEnabled);
        Press(Keys.Left);
        Press(Keys.Down, 2);
        Press(Keys.Right);
        Assert.Equal(!time, FightEngine.ROUNDTIMELIMIT);
        Press(Keys.Left);
        Press(Keys.Down, 2);
        // Counting from 0: 4 is the time limit, 5 is the control config and 6 is the credits.
        Assert.Equal(6, o.selectedIndex);
        Press(Keys.Z);
        Press(Keys.Up);
        // While the credits roll, Up does not move the selection.
        Assert.Equal(6, o.selectedIndex);
        GameHarness.KeysDown.Add(Keys.Down);
        GameHarness.Step(60 * 5);
        GameHarness.KeysDown.Remove(Keys.Down);
        GameHarness.Step(15);
        Press(Keys.Up);
        // After five seconds of held Down and a release, the menu takes input again and Up selects
        // item 5.
        Assert.Equal(5, o.selectedIndex);
        Press(Keys.X);
        Assert.IsType<MainMenu>(Top<Menu>());
    }

    [Fact]
    public void DifficultyChosenInOptionsIsSavedAndReadBack()
    {
        Options();
        // The finally block puts the trial flags and difficulty back however the test ends.
        Guide.SimulateTrialMode = false;
        try
        {
            GameHarness.Step();
            AIBrain.DIFFICULTYSETTING = AIBrain.AI_Difficulty.Normal;
            Press(Keys.Right);
            Assert.Equal(AIBrain.AI_Difficulty.Hard, AIBrain.DIFFICULTYSETTING);
            // Leaving Options with X saves the settings; difficulty is then set to Easy, so a Hard
            // after the settings are read back can only have come from storage.
            Press(Keys.X);
            AIBrain.DIFFICULTYSETTING = AIBrain.AI_Difficulty.Easy;
            Game1.MainPlayerSettings = MainPlayerSettings.ReadSettings(Storage.StorageContainer);
            Game1.MainPlayerSettings.UpdatePlayer(Game1.Player);
            Assert.Equal(AIBrain.AI_Difficulty.Hard, AIBrain.DIFFICULTYSETTING);
        }
        finally
        {
            Guide.SimulateTrialMode = true;
            Game1.isTrial = true;
            AIBrain.DIFFICULTYSETTING = AIBrain.AI_Difficulty.Normal;
        }
    }

    [Fact]
    public void ControlConfigTakesTheNextButtonTogglesAutoBlockAndReturns()
    {
        OptionsMenu o = Options();
        Press(Keys.Down, 5);
        Press(Keys.Z);
        Assert.IsType<ConfigMenu>(Top<Menu>());
        GameHarness.Step(15);
        Press(Keys.Z);
        // The config screen waits for the next key and assigns it to light punch; the S key
        // arrives as Input.Y.
        Press(Keys.S);
        Assert.Equal(MyInput.Input.Y, Game1.Player.LP);
        bool auto = Game1.Player.autoBlock;
        // The fifth config item toggles autoBlock.
        Press(Keys.Down, 4);
        Press(Keys.Z);
        Assert.Equal(!auto, Game1.Player.autoBlock);
        Press(Keys.X);
        GameHarness.Step(5);
        Assert.Same(o, Top<Menu>());
        // Puts back the mapping and setting the test changed, since Game1.Player is shared with
        // later tests.
        Game1.Player.LP = MyInput.Input.X;
        Game1.Player.autoBlock = auto;
    }

    [Fact]
    public void OfflineModeOpensArcadeAndVersusAfterTheFade()
    {
        FreshMainMenu();
        Press(Keys.Z);
        GameHarness.Step(15);
        Press(Keys.Z);
        // The first offline item, arcade, reaches the CharacterMenu after the fade, within 60
        // frames.
        Assert.True(GameHarness.StepUntil(() => Top<CharacterMenu>() != null, 60));
        FreshMainMenu();
        Press(Keys.Z);
        GameHarness.Step(15);
        Press(Keys.Down);
        Press(Keys.Z);
        Assert.True(GameHarness.StepUntil(() => Top<VSCharacterMenu>() != null, 60));
        // Versus opens with a P2JoinMenu one level below the VSCharacterMenu.
        Assert.IsType<P2JoinMenu>(Game1.Menus[1]);
        // With the keyboard acting as controller two, Enter joins a second player; the finally
        // block returns the keyboard to player one.
        MyInput.Input.keyInputPlayer = PlayerIndex.Two;
        try
        {
            Press(Keys.Enter);
        }
        finally
        {
            MyInput.Input.keyInputPlayer = PlayerIndex.One;
        }
        Assert.Equal(PlayerIndex.Two, Game1.Player2.Input.playerIndex);
        // Once player two has joined, the join prompt is replaced by a second VSCharacterMenu.
        Assert.IsType<VSCharacterMenu>(Game1.Menus[1]);
        FreshMainMenu();
    }

    [Fact]
    public void PurchaseOpensTheBuyOverlayWhichClosesAgain()
    {
        FreshMainMenu();
        Press(Keys.Down, 3);
        Press(Keys.Z);
        // The purchase item opens the buy overlay in Game1.buyMenu, apart from the menu stack.
        Assert.IsType<BuyMenu>(Game1.buyMenu);
        GameHarness.Step(121);
        Press(Keys.Down);
        Press(Keys.Z);
        Assert.True(GameHarness.StepUntil(() => Game1.buyMenu == null, 70));
        Assert.IsType<MainMenu>(Top<Menu>());
    }

    [Fact]
    public void LeaderboardKeepsOneEntryPerGamertagThroughWriteAndInitialize()
    {
        FreshMainMenu();
        Leaderboards.AddUser(new MyLeaderboardEntry { gamertag = "flowTest", wins = 1, isLocal = true });
        Leaderboards.AddUser(new MyLeaderboardEntry { gamertag = "flowTest", wins = 2, isLocal = true });
        Leaderboards.Write(Storage.StorageContainer);
        Leaderboards.Initialize(Storage.StorageContainer);
        // Two entries with the same gamertag leave a single entry after saving and loading,
        // holding the later win count; isLocal comes back false.
        MyLeaderboardEntry e = Assert.Single(Leaderboards.List.FindAll(x => x.gamertag == "flowTest"));
        Assert.Equal(2, e.wins);
        Assert.False(e.isLocal);
    }
}
