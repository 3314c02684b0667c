using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Swarm.Tests
{
    [Collection("Game")]
    public class StartTests
    {
        [Fact]
        public void TrialStartsWithSplashStoryAndTrialMenu()
        {
            using (GameDriver driver = new GameDriver())
            {
                Assert.True(Guide.IsTrialMode);
                driver.WaitForScreen<CydemexSplashScreen>();
                driver.Press(Keys.Enter);
                driver.WaitForScreen<StoryScreen>();
                driver.Press(Keys.Enter);
                MainMenuScreen menu = driver.WaitForScreen<MainMenuScreen>();
                Assert.NotNull(menu);
                driver.Press(Keys.Enter);
                Assert.True(driver.Until(() => SwarmGame.IsGamepadSelected));
            }
        }

        [Fact]
        public void SecondGameStarts()
        {
            using (GameDriver driver = new GameDriver())
            {
                Assert.NotNull(driver.WaitForScreen<CydemexSplashScreen>());
            }
        }
    }
}
