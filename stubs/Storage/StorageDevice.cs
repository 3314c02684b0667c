// Stand-in for XNA 3.1's StorageDevice (Microsoft.Xna.Framework.Storage): the device is a folder
// on this machine, named by the environment variable SWARM_STORAGE or, by default, Swarm/Storage
// under the user's local data folder. It is connected while that folder exists.
using System;
using System.IO;

namespace Microsoft.Xna.Framework.Storage
{
    /// <summary>
    /// A storage device (a memory unit or hard drive on the console; a folder here).
    /// </summary>
    public class StorageDevice
    {
        private readonly string folder;

        internal StorageDevice(string folder)
        {
            this.folder = folder;
            Directory.CreateDirectory(folder);
        }

        /// <summary>
        /// The folder the selector picks: SWARM_STORAGE, else the user's data folder.
        /// </summary>
        internal static string DefaultFolder
        {
            get
            {
                string folder = Environment.GetEnvironmentVariable("SWARM_STORAGE");
                if (string.IsNullOrEmpty(folder))
                    folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Swarm", "Storage");
                return folder;
            }
        }

        public bool IsConnected
        {
            get { return Directory.Exists(folder); }
        }

        /// <summary>
        /// Opens (and creates) the container of that name on this device.
        /// </summary>
        public StorageContainer OpenContainer(string titleName)
        {
            return new StorageContainer(Path.Combine(folder, titleName));
        }
    }
}
