namespace Swarm
{
    /// <summary>
    /// Award slots by name, for the awards whose index the code does not write as a number. The
    /// value is the award's index in SwarmGame.AwardHasChanged and on the Awards screen.
    /// </summary>
    public enum AwardManager
    {
        Quota50XCombo = 5,
        Quota100XCombo = 6,
    }
}
