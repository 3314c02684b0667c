// Stand-in for XNA 3.1's GamerPresence (rich presence, shown nowhere here).
namespace Microsoft.Xna.Framework.GamerServices
{
    /// <summary>
    /// What a profile shows others it is doing.
    /// </summary>
    public class GamerPresence
    {
        public GamerPresenceMode PresenceMode { get; set; }
        public int PresenceValue { get; set; }
    }
}
