using SwarmData.Screen;

namespace Swarm
{
    /// <summary>
    /// A menu screen without entries of its own, such as an award popup: the base menu's
    /// vertical and horizontal navigation is off, so the directions (AwardShow closes on Right)
    /// move no focus and only the screen's own input handling answers them.
    /// </summary>
    public class GameMenuScreen2 : GameMenuScreen
    {
        public GameMenuScreen2()
        {
            verticalMenu = false;
            horizontalMenu = false;
        }
    }
}
