// Stand-in for XNA 3.1's GameDefaults (a profile's game settings).
namespace Microsoft.Xna.Framework.GamerServices
{
    /// <summary>
    /// Profile game settings; only the invert-Y default is read.
    /// </summary>
    public class GameDefaults
    {
        public bool InvertYAxis { get; }
    }
}
