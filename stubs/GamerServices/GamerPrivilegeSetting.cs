// Stand-in for XNA 3.1's GamerPrivilegeSetting; only the value the game compares with.
namespace Microsoft.Xna.Framework.GamerServices
{
    public enum GamerPrivilegeSetting
    {
        Blocked,
    }
}
