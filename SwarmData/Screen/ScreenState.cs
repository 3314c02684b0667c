namespace SwarmData.Screen
{
    /// <summary>
    /// Where a <see cref="GameScreen"/> is in its life: coming on, on, going off, or off (gone,
    /// or covered by another screen).
    /// </summary>
    public enum ScreenState
    {
        TransitionOn,
        Active,
        TransitionOff,
        Hidden,
    }
}
