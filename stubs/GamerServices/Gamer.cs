// Stand-in for XNA 3.1's Gamer (Microsoft.Xna.Framework.GamerServices): nobody is signed in here.
namespace Microsoft.Xna.Framework.GamerServices
{
    /// <summary>
    /// A gamer profile; SignedInGamers holds none on this machine.
    /// </summary>
    public abstract class Gamer
    {
        private static readonly SignedInGamerCollection signedInGamers = new SignedInGamerCollection();

        public static SignedInGamerCollection SignedInGamers
        {
            get { return signedInGamers; }
        }

        public string Gamertag { get; protected set; }
    }
}
