using System.Collections.Concurrent;
using Microsoft.Xna.Framework.Graphics;

namespace SwarmData
{
    /// <summary>
    /// Loads sprite fonts through the content manager, each asset once.
    /// </summary>
    public class FontManager
    {
        private readonly ConcurrentDictionary<string, SpriteFont> fonts = new ConcurrentDictionary<string, SpriteFont>();

        /// <summary>
        /// The sprite font of the content asset <paramref name="path"/>, loaded on first use.
        /// <paramref name="name"/> is the caller's label for it; fonts are kept by asset, because
        /// callers use one label for different assets.
        /// </summary>
        public SpriteFont CreateFont(string name, string path)
        {
            return fonts.GetOrAdd(path, asset => FrameworkCore.ContentManager.Load<SpriteFont>(asset));
        }
    }
}
