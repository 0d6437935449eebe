using Menus;
using MovieClips;
using Xunit;

public class StartTests
{
    [Fact]
    public void GameGoesFromLoadingThroughIntroToStartMenu()
    {
        AvatarFighter.Game1 game = GameHarness.Start();
        Assert.IsType<Loading>(AvatarFighter.Game1.Scene[0]);
        Assert.True(GameHarness.StepUntil(() => AvatarFighter.Game1.Scene.Count > 0 && AvatarFighter.Game1.Scene[0] is Intro, 10));
        Assert.True(Loading.Loaded);
        GameHarness.Step(60 * 10);
        Assert.Empty(AvatarFighter.Game1.Menus);
        Assert.True(GameHarness.StepUntil(() => AvatarFighter.Game1.Menus.Count > 0 && AvatarFighter.Game1.Menus[0] is StartMenu, 60));
        Assert.Equal(0, AvatarFighter.Game1.Scene.Count);
    }
}
