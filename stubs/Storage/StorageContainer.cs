// Stand-in for XNA 3.1's StorageContainer: a folder on the storage device's folder, and the
// game's own folder as the title location.
using System;
using System.IO;

namespace Microsoft.Xna.Framework.Storage
{
    /// <summary>
    /// A container of files on a storage device.
    /// </summary>
    public class StorageContainer : IDisposable
    {
        internal StorageContainer(string path)
        {
            Path = path;
            Directory.CreateDirectory(path);
        }

        /// <summary>
        /// The folder the game was started from (where its Content folder lies).
        /// </summary>
        public static string TitleLocation
        {
            get { return AppContext.BaseDirectory; }
        }

        public string Path { get; private set; }

        public void Dispose()
        {
        }
    }
}
