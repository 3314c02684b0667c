// Stand-in for XNA 3.1's GamerPrivileges of a signed-in profile.
namespace Microsoft.Xna.Framework.GamerServices
{
    /// <summary>
    /// What a profile may do; purchases and messages are refused here.
    /// </summary>
    public class GamerPrivileges
    {
        public bool AllowPurchaseContent { get; }
        public GamerPrivilegeSetting AllowCommunication { get; } = GamerPrivilegeSetting.Blocked;
    }
}
