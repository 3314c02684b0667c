// Stand-in for XNA 3.1's SignedInGamerCollection: no profile is signed in on any controller.
namespace Microsoft.Xna.Framework.GamerServices
{
    /// <summary>
    /// The gamers signed in per controller; every slot is empty here.
    /// </summary>
    public class SignedInGamerCollection
    {
        private readonly SignedInGamer[] gamers = new SignedInGamer[4];

        public SignedInGamer this[PlayerIndex index]
        {
            get { return gamers[(int)index]; }
        }
    }
}
