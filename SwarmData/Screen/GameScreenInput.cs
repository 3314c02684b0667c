namespace SwarmData.Screen
{
    /// <summary>
    /// One player's menu actions this frame, filled by the <see cref="GameScreenManager"/>:
    /// select (pad A / Enter), cancel (pad B / Backspace), left bumper (pad LB / Q) and right bumper
    /// (pad RB / E), each true on the frame it is pressed.
    /// </summary>
    public class GameScreenInput
    {
        public bool MenuSelect;
        public bool MenuCancel;
        public bool MenuLeftBumber;
        public bool MenuRightBumber;
    }
}
