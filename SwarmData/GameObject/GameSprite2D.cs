using Microsoft.Xna.Framework.Graphics;
using SwarmData.Render;

namespace SwarmData.GameObject
{
    /// <summary>
    /// A 2D scene node that draws sprites cut from one texture. Hang it under one of
    /// <see cref="FrameworkCore.Scene2DLayers"/> or <see cref="FrameworkCore.Scene2DTopLayer"/>.
    /// </summary>
    public class GameSprite2D : GameSceneNode
    {
        private Texture2D texture;
        private Sprite2DObject[] sprites = new Sprite2DObject[0];

        /// <summary>The texture the sprites are cut from.</summary>
        public Texture2D TextureResource
        {
            get { return texture; }
        }

        /// <summary>
        /// Loads the texture <paramref name="fileName"/> and makes room for
        /// <paramref name="count"/> sprites.
        /// </summary>
        public void Create(int count, string fileName)
        {
            texture = FrameworkCore.ContentManager.Load<Texture2D>(fileName);
            sprites = new Sprite2DObject[count];
        }

        /// <summary>
        /// Puts a new sprite showing the whole texture at its own size in slot
        /// <paramref name="index"/> and returns it.
        /// </summary>
        public Sprite2DObject AddSprite(int index, string name)
        {
            Sprite2DObject sprite = new Sprite2DObject(name, texture.Bounds);
            sprites[index] = sprite;
            return sprite;
        }

        /// <summary>
        /// Draws every visible sprite with the frame's 2D sprite batch.
        /// </summary>
        protected override void OnDraw(RenderTracer renderTracer)
        {
            SpriteBatch spriteBatch = FrameworkCore.SpriteBatch;
            for (int i = 0; i < sprites.Length; i++)
            {
                Sprite2DObject sprite = sprites[i];
                if (sprite != null && sprite.Visible)
                {
                    spriteBatch.Draw(texture, sprite.ScreenRectangle, sprite.SourceRectangle, sprite.DrawColor);
                }
            }
        }
    }
}
