using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SwarmData.Text;

namespace SwarmData
{
    /// <summary>
    /// Holds the <see cref="TextItem"/>s on screen and draws them every frame, above the screens.
    /// Items may be added from a loading thread while a frame is drawn.
    /// </summary>
    public class TextManager
    {
        private readonly List<TextItem> items = new List<TextItem>();

        public void AddText(TextItem item)
        {
            lock (items)
            {
                items.Add(item);
            }
        }

        public void RemoveText(TextItem item)
        {
            lock (items)
            {
                items.Remove(item);
            }
        }

        /// <summary>
        /// Draws every visible item with alpha blending of unpremultiplied colours.
        /// </summary>
        internal void Draw(SpriteBatch spriteBatch)
        {
            lock (items)
            {
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
                for (int i = 0; i < items.Count; i++)
                {
                    TextItem item = items[i];
                    if (item.Visible)
                    {
                        spriteBatch.DrawString(item.Font, item.Text, item.Position, item.Color, 0f,
                            Vector2.Zero, item.Scale, SpriteEffects.None, 0f);
                    }
                }
                spriteBatch.End();
            }
        }
    }
}
