using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework.Content;

namespace SwarmData
{
    /// <summary>
    /// A content manager that finds an asset whatever the case of its name: the game loads e.g.
    /// both "Textures/PressStart" and "textures/pressstart", and the Linux file system tells them
    /// apart. Both spellings load the same file, once.
    /// </summary>
    internal class CaseInsensitiveContentManager : ContentManager
    {
        private readonly Lazy<Dictionary<string, string>> assetNames;

        public CaseInsensitiveContentManager(IServiceProvider serviceProvider, string rootDirectory)
            : base(serviceProvider, rootDirectory)
        {
            assetNames = new Lazy<Dictionary<string, string>>(IndexAssets);
        }

        /// <summary>
        /// Loads the asset under the spelling it has on disk (the name is passed on unchanged when
        /// no built asset matches it).
        /// </summary>
        public override T Load<T>(string assetName)
        {
            string key = assetName.Replace('\\', '/').ToLowerInvariant();
            string actualName;
            return base.Load<T>(assetNames.Value.TryGetValue(key, out actualName) ? actualName : assetName);
        }

        /// <summary>
        /// Maps the lower-case name of every built asset (.xnb) under the root to its name on disk
        /// (none when there is no content folder).
        /// </summary>
        private Dictionary<string, string> IndexAssets()
        {
            Dictionary<string, string> names = new Dictionary<string, string>();
            if (!Directory.Exists(RootDirectory))
            {
                return names;
            }

            foreach (string file in Directory.EnumerateFiles(RootDirectory, "*.xnb", SearchOption.AllDirectories))
            {
                string relative = Path.GetRelativePath(RootDirectory, file).Replace('\\', '/');
                relative = relative.Substring(0, relative.Length - ".xnb".Length);
                names[relative.ToLowerInvariant()] = relative;
            }
            return names;
        }
    }
}
