namespace SwarmData.Input
{
    /// <summary>
    /// The named controls the screens test with <see cref="InputComponent.IsStrokeControlPad"/>.
    /// Each answers to a game pad button and to a keyboard key (the keyboard belongs to player one):
    /// A and Accept: pad A / Enter; B and Circle: pad B / Backspace; X and Square: pad X / X;
    /// Start: pad Start / Space; Pause: pad Start / P; Left, Right, Up: pad DPad or left stick /
    /// arrow keys; DPadDown: pad DPad down / Page Down; DPadLeft: pad DPad left / Home;
    /// DPadUp: pad DPad up / Page Up; Click: left stick click / C.
    /// </summary>
    public enum ControlPad
    {
        A,
        B,
        X,
        Start,
        Left,
        Right,
        Up,
        DPadDown,
        DPadLeft,
        DPadUp,
        Accept,
        Pause,
        Click,
        Circle,
        Square,
    }
}
