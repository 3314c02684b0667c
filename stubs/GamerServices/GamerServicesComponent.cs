// Stand-in for XNA 3.1's GamerServicesComponent: a plain component, as there is no Xbox
// service to pump here.
namespace Microsoft.Xna.Framework.GamerServices
{
    /// <summary>
    /// Keeps the gamer services running; a plain component on this machine.
    /// </summary>
    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game)
            : base(game)
        {
        }
    }
}
