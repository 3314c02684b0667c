using Microsoft.Xna.Framework;

namespace SwarmData.GameObject
{
    /// <summary>
    /// One sprite of a <see cref="GameSprite2D"/>: which part of the texture it shows, where on
    /// screen, and its tint. <see cref="ScreenRectangle"/> is the same place as
    /// <see cref="ScreenPosition"/> and <see cref="ScreenSize"/>, so whichever was set last counts.
    /// </summary>
    public class Sprite2DObject
    {
        internal Sprite2DObject(string name, Rectangle textureBounds)
        {
            Name = name;
            SourceRectangle = textureBounds;
            ScreenSize = new Vector2(textureBounds.Width, textureBounds.Height);
            Color = Color.White;
            Alpha = 255;
            Visible = true;
        }

        /// <summary>The label given to <see cref="GameSprite2D.AddSprite"/>.</summary>
        public string Name { get; }

        /// <summary>Opacity 0 to 255, applied on top of the alpha of <see cref="Color"/>.</summary>
        public byte Alpha { get; set; }

        /// <summary>Tint (unpremultiplied; its alpha is multiplied with <see cref="Alpha"/>).</summary>
        public Color Color { get; set; }

        /// <summary>Top-left corner on screen, in pixels.</summary>
        public Vector2 ScreenPosition { get; set; }

        /// <summary>Size on screen, in pixels; it starts as the texture's size.</summary>
        public Vector2 ScreenSize { get; set; }

        /// <summary>Position and size on screen as one rectangle.</summary>
        public Rectangle ScreenRectangle
        {
            get
            {
                return new Rectangle((int)ScreenPosition.X, (int)ScreenPosition.Y, (int)ScreenSize.X, (int)ScreenSize.Y);
            }
            set
            {
                ScreenPosition = new Vector2(value.X, value.Y);
                ScreenSize = new Vector2(value.Width, value.Height);
            }
        }

        /// <summary>The part of the texture shown; it starts as the whole texture.</summary>
        public Rectangle SourceRectangle { get; set; }

        public bool Visible { get; set; }

        /// <summary>The colour the sprite is drawn with: the tint with its alpha scaled by <see cref="Alpha"/>.</summary>
        internal Color DrawColor
        {
            get
            {
                Color color = Color;
                color.A = (byte)(color.A * Alpha / 255);
                return color;
            }
        }
    }
}
