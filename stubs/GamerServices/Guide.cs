// Stand-in for the Xbox-only XNA 3.1 Guide (Microsoft.Xna.Framework.GamerServices), which MonoGame
// does not have. There is no marketplace, sign-in or messaging service here: the calls open
// nothing, the game stays a trial, and no Guide overlay is ever visible.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Xna.Framework.Storage;

namespace Microsoft.Xna.Framework.GamerServices
{
    /// <summary>
    /// Stand-in for the system guide: trial state, marketplace, sign-in, messages and the
    /// storage device selector.
    /// </summary>
    public static class Guide
    {
        /// <summary>
        /// As in XNA on Windows, the trial state is simulated. It starts as a trial at every start;
        /// only test code sets it to paid.
        /// </summary>
        public static bool SimulateTrialMode { get; set; } = true;

        public static bool IsTrialMode
        {
            get { return SimulateTrialMode; }
        }

        /// <summary>
        /// The guide never opens here.
        /// </summary>
        public static bool IsVisible
        {
            get { return false; }
        }

        public static void ShowMarketplace(PlayerIndex player)
        {
            Console.WriteLine("Marketplace: not available on this machine; the game stays a trial.");
        }

        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
            Console.WriteLine("Sign-in: not available on this machine.");
        }

        public static void ShowComposeMessage(PlayerIndex player, string text, IEnumerable<Gamer> recipients)
        {
            Console.WriteLine("Messages: not available on this machine.");
        }

        /// <summary>
        /// Selects the one storage device of this machine at once (a folder, see StorageDevice).
        /// </summary>
        public static IAsyncResult BeginShowStorageDeviceSelector(AsyncCallback callback, object state)
        {
            TaskCompletionSource<StorageDevice> selection = new TaskCompletionSource<StorageDevice>(state);
            selection.SetResult(new StorageDevice(StorageDevice.DefaultFolder));
            if (callback != null)
                callback(selection.Task);
            return selection.Task;
        }

        public static StorageDevice EndShowStorageDeviceSelector(IAsyncResult result)
        {
            return ((Task<StorageDevice>)result).Result;
        }
    }
}
