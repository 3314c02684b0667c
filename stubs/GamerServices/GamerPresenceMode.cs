// Stand-in for XNA 3.1's GamerPresenceMode; only the value the game sets.
namespace Microsoft.Xna.Framework.GamerServices
{
    public enum GamerPresenceMode
    {
        Level,
    }
}
