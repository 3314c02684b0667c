using System;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Graphics;

namespace SwarmPipeline.Textures
{
    /// <summary>
    /// Imports a plain portable pixmap (the text form, magic "P3": width, height, largest value,
    /// then red, green, blue per pixel, row by row; '#' starts a comment) as a Color bitmap, so
    /// the placeholder textures are text in the repository.
    /// </summary>
    [ContentImporter(".ppm", DisplayName = "Plain Pixmap Importer - Swarm", DefaultProcessor = "TextureProcessor")]
    public class PlainPixmapImporter : ContentImporter<TextureContent>
    {
        public override TextureContent Import(string filename, ContentImporterContext context)
        {
            int[] values = File.ReadAllLines(filename)
                .SelectMany(line => line.Split('#')[0].Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
                .Skip(1)
                .Select(int.Parse)
                .ToArray();
            int width = values[0];
            int height = values[1];
            int maxValue = values[2];

            PixelBitmapContent<Color> bitmap = new PixelBitmapContent<Color>(width, height);
            int next = 3;
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    bitmap.SetPixel(x, y, new Color(
                        values[next] * 255 / maxValue,
                        values[next + 1] * 255 / maxValue,
                        values[next + 2] * 255 / maxValue));
                    next += 3;
                }
            }

            Texture2DContent texture = new Texture2DContent();
            texture.Identity = new ContentIdentity(filename);
            texture.Mipmaps.Add(bitmap);
            return texture;
        }
    }
}
