/*
 * Runs the game two ways: in process through GameHarness, stepping frames and checking Game1.Scene
 * and Game1.Menus, and as a separate dotnet process to check that a startup failure keeps it
 * running.
 */
using System;
using System.Diagnostics;
using System.IO;
using AvatarFighter;
using Menus;
using Microsoft.Xna.Framework.Input;
using MovieClips;
using Xunit;

public class StartTests
{
    [Fact]
    public void GameGoesFromLoadingThroughIntroToStartMenuAndStartMovesOn()
    {
        GameHarness.Start();
        Assert.IsType<Loading>(Game1.Scene[0]);
        // StepUntil reports whether the condition held within the given step count, so Intro must
        // replace Loading within 10 steps.
        Assert.True(GameHarness.StepUntil(() => Game1.Scene.Count > 0 && Game1.Scene[0] is Intro, 10));
        Assert.True(Loading.Loaded);
        // After 600 steps no menu may be up yet.
        GameHarness.Step(60 * 10);
        Assert.Empty(Game1.Menus);
        Assert.True(GameHarness.StepUntil(() => Game1.Menus.Count > 0 && Game1.Menus[0] is StartMenu, 60));
        Assert.Equal(0, Game1.Scene.Count);

        GameHarness.Step(Menu.INIT_REPEATDELAY);
        GameHarness.Press(Keys.Enter);
        Assert.True(GameHarness.StepUntil(() => Game1.Menus[0] is MainMenu, 300));
        Assert.NotNull(Game1.Player.gamer);
    }

    // Started where Content/animations.txt is missing, Game1 throws and Program opens the crash screen (ExceptionGame), which stays up.
    [Fact]
    public void AnExceptionInGame1OpensTheCrashScreenInsteadOfEndingTheProgram()
    {
        // A fresh empty working directory leaves relative Content paths with nothing to find.
        string dir = Path.Combine(Path.GetTempPath(), "AvatarFighterTests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        ProcessStartInfo start = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "AvatarFighter.dll") + "\"") { WorkingDirectory = dir };
        using (Process program = Process.Start(start))
        {
            // Staying up past 8000 ms is the pass condition; killing it keeps the process from
            // outliving the test.
            bool ended = program.WaitForExit(8000);
            if (!ended)
                program.Kill();
            // ExitCode is read only when the process ended, since Process.ExitCode throws while it
            // still runs.
            Assert.False(ended, "the program ended with exit code " + (ended ? program.ExitCode : 0));
        }
    }
}
