using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using AvatarFighter;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
[assembly: Xunit.TestCollectionOrderer("StartTestsFirst", "AvatarFighter.Tests")]

// The test classes share one game: StartTests, which sees it start, runs first, the others then in name order.
public class StartTestsFirst : Xunit.ITestCollectionOrderer
{
    public IEnumerable<Xunit.Abstractions.ITestCollection> OrderTestCollections(IEnumerable<Xunit.Abstractions.ITestCollection> collections)
    {
        return collections.OrderBy(c => c.DisplayName.EndsWith(" StartTests") ? 0 : 1).ThenBy(c => c.DisplayName);
    }
}

// Starts the one Game1 of the test process as Program does, steps it with a fixed frame time
// (Game1.FRAMETIME, no waiting on the clock) and presses keys through the keyboard that MyInput.Input reads.
public static class GameHarness
{
    static readonly MethodInfo doUpdate = typeof(Game).GetMethod("DoUpdate", BindingFlags.Instance | BindingFlags.NonPublic);
    static readonly MethodInfo doDraw = typeof(Game).GetMethod("DoDraw", BindingFlags.Instance | BindingFlags.NonPublic);
    static readonly GameTime time = new GameTime();
    public static Game1 Game;

    public static List<Keys> KeysDown
    {
        get { return (List<Keys>)typeof(Keyboard).GetField("_keys", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null); }
    }

    public static Game1 Start()
    {
        if (Game == null)
        {
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            Environment.SetEnvironmentVariable("AVATARFIGHTER_SAVE_DIR", Path.Combine(Path.GetTempPath(), "AvatarFighterTests", Guid.NewGuid().ToString("N")));
            Game = new Game1();
            Game.RunOneFrame();
        }
        return Game;
    }

    public static void Step(int frames = 1)
    {
        for (int i = 0; i < frames; i++)
        {
            time.ElapsedGameTime = Game1.FRAMETIME;
            time.TotalGameTime += Game1.FRAMETIME;
            doUpdate.Invoke(Game, new object[] { time });
            doDraw.Invoke(Game, new object[] { time });
        }
    }

    // Steps until done() holds; false if it does not within maxFrames.
    public static bool StepUntil(Func<bool> done, int maxFrames)
    {
        for (int i = 0; i < maxFrames && !done(); i++)
            Step();
        return done();
    }

    // Holds the keys down for one frame, then releases them for one frame.
    public static void Press(params Keys[] keys)
    {
        KeysDown.AddRange(keys);
        Step();
        KeysDown.RemoveAll(k => Array.IndexOf(keys, k) >= 0);
        Step();
    }
}
