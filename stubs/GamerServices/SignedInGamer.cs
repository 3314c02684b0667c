// Stand-in for XNA 3.1's SignedInGamer. No instance is made on this machine (nobody signs in).
namespace Microsoft.Xna.Framework.GamerServices
{
    /// <summary>
    /// A signed-in profile with its defaults, presence and privileges.
    /// </summary>
    public class SignedInGamer : Gamer
    {
        public GameDefaults GameDefaults { get; } = new GameDefaults();
        public GamerPresence Presence { get; } = new GamerPresence();
        public GamerPrivileges Privileges { get; } = new GamerPrivileges();
        public bool IsSignedInToLive { get; }
    }
}
