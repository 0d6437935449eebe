/*
 * Drives the game's start-up path: sign-in, save storage, options, settings files and trial mode.
 * NewSaveDir points AVATARFIGHTER_SAVE_DIR at a new temporary folder and returns where the
 * settings file will be written. StartGame resets in-memory settings, trial flags, scene and
 * menus, then presses START until the Main menu appears. Calling StartGame twice therefore
 * simulates a restart that reads what the first run saved.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using AvatarFighter;
using Menus;
using MyFightEngine;
using Xunit;

// Sign-in, storage, settings and trial through the Start menu, as a start of the game after the intro goes.
public class PlatformTests
{
    static string NewSaveDir()
    {
        // A GUID folder name means each test starts with no settings file.
        string dir = Path.Combine(Path.GetTempPath(), "AvatarFighterTests", Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable("AVATARFIGHTER_SAVE_DIR", dir);
        return Path.Combine(dir, "Avatar Fighter Online", "settings.dat");
    }

    static void Press(Keys k, int times = 1)
    {
        for (int i = 0; i < times; i++)
            GameHarness.Press(k);
    }

    // A fresh start: default settings in memory, the Start menu, START on the keyboard, until the Main menu.
    static void StartGame()
    {
        GameHarness.Start();
        // Every start is in trial mode with no buy menu showing.
        Guide.SimulateTrialMode = true;
        Game1.isTrial = true;
        Game1.buyMenu = null;
        Game1.MainPlayerSettings = MainPlayerSettings.DefaultSettings;
        Game1.Scene.Clear();
        Game1.Menus.replaceChildren(new StartMenu());
        GameHarness.Step(15);
        GameHarness.Press(Keys.Enter);
        Assert.True(GameHarness.StepUntil(() => Game1.Menus.Count > 0 && Game1.Menus[0] is MainMenu, 60));
        GameHarness.Step(15);
    }

    [Fact]
    public void StartSignsTheKeyboardPlayerInAndSettingsSurviveARestart()
    {
        string file = NewSaveDir();
        try
        {
            StartGame();
            Assert.Equal(PlayerIndex.One, Game1.Player.PlayerIndex);
            Assert.Equal("Player1", Game1.Player.Gamertag);
            Assert.Equal(Storage.StorageState.Ready, Storage.State);
            byte[] look = Game1.Player.description.Description;
            Assert.True(Game1.sfxEnabled);

            // From the first item, four Downs reach Options, where three Downs and Right turn
            // sound effects off. X leaves and must write the settings file.
            Press(Keys.Down, 4);
            Press(Keys.Z);
            GameHarness.Step(15);
            Assert.IsType<OptionsMenu>(Game1.Menus[0]);
            Press(Keys.Down, 3);
            Press(Keys.Right);
            Assert.False(Game1.sfxEnabled);
            Press(Keys.X);
            Assert.True(File.Exists(file));

            StartGame();
            Assert.False(Game1.sfxEnabled);
            // The avatar look and sound setting survive the restart. A Custom fighter is built on
            // the player's own description object, then unloaded.
            Assert.Equal(look, Game1.Player.description.Description);
            Avatar custom = FightEngine.CreateAvatar(Game1.Player, CharacterType.Custom, Vector2.Zero);
            Assert.Same(Game1.Player.description, custom.xboxAvatar.Description);
            custom.xboxAvatar.UnloadAvatar();
        }
        finally
        {
            // Sound effects are turned back on for the tests that follow.
            Game1.sfxEnabled = true;
        }
    }

    [Fact]
    public void WithoutAProfileStartFallsBackToPressStart()
    {
        GameHarness.Start();
        // An empty gamertag means no profile, and keyboard input goes to player three.
        Environment.SetEnvironmentVariable("AVATARFIGHTER_GAMERTAG", "");
        MyInput.Input.keyInputPlayer = PlayerIndex.Three;
        try
        {
            StartMenu s = new StartMenu();
            Game1.Scene.Clear();
            Game1.Menus.replaceChildren(s);
            GameHarness.Step(15);
            GameHarness.Press(Keys.Enter);
            // A warning state must appear and give way to PressStart on the next frame, leaving
            // nobody signed in and the same Start menu on top.
            Assert.True(GameHarness.StepUntil(() => s.state == StartMenu.MenuState.NoProfileWarning, 10));
            GameHarness.Step();
            Assert.Equal(StartMenu.MenuState.PressStart, s.state);
            Assert.Null(Game1.Player);
            Assert.Same(s, Game1.Menus[0]);
        }
        finally
        {
            MyInput.Input.keyInputPlayer = PlayerIndex.One;
            Environment.SetEnvironmentVariable("AVATARFIGHTER_GAMERTAG", null);
        }
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void ADamagedSettingsFileGivesTheDefaults(bool truncated)
    {
        string file = NewSaveDir();
        StartGame();
        MainPlayerSettings bad = MainPlayerSettings.DefaultSettings;
        bad.sfxDisabled = true;
        // One past the last valid move index, together with sound turned off.
        bad.specialA = SpecialMove.moves.Length;
        MainPlayerSettings.WriteSettings(Storage.StorageContainer, bad);
        if (truncated)
            File.WriteAllBytes(file, new byte[] { 1, 0, 0, 0, 1, 0, 1 });

        StartGame();
        // Either way the defaults come back: the default special move and sound on.
        Assert.Equal(MainPlayerSettings.DefaultSettings.specialA, Game1.MainPlayerSettings.specialA);
        Assert.Equal(MainPlayerSettings.DefaultSettings.specialA, Game1.Player.specialA);
        Assert.True(Game1.sfxEnabled);
    }

    [Fact]
    public void XboxLiveInTrialOpensTheBuyMenuAndBuyingLeavesTheTrial()
    {
        NewSaveDir();
        StartGame();
        Press(Keys.Down);
        Press(Keys.Z);
        // Choosing XBOX LIVE in trial opens the buy menu. After 121 frames, Z on the first item
        // leaves the game in trial with the menu open, and Down then Z closes it.
        Assert.IsType<BuyMenu>(Game1.buyMenu);
        GameHarness.Step(121);
        Press(Keys.Z);
        GameHarness.Step(5);
        Assert.True(Game1.isTrial);
        Assert.True(Guide.IsTrialMode);
        Assert.NotNull(Game1.buyMenu);
        Press(Keys.Down);
        Press(Keys.Z);
        Assert.True(GameHarness.StepUntil(() => Game1.buyMenu == null, 70));
    }
}
