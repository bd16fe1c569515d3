/*
 * Places each input for SpritePacker, tallest first, left to right. A new row starts when the next
 * input would pass the row width, and each row is as tall as its tallest input.
 */
using SixLabors.ImageSharp;
using System;

namespace STSpritePacker.Sprites
{
    /// <summary>
    /// Packs all inputs into one image, in rows of inputs sorted by height
    /// </summary>
    public class AtlasPacker : SpritePacker
    {
        public AtlasPacker(Texture[] textures) : base(textures)
        {
        }

        public override void Generate()
        {
            int[] order = new int[textures.Length];
            int[] heights = new int[textures.Length];
            long area = 0;
            int row_width = 0;
            for (int i = 0; i < textures.Length; i++)
            {
                order[i] = i;
                // Negated so that the ascending sort puts the tallest first. order is sorted along
                // with the heights, so it maps sorted slots back to input indices.
                heights[i] = -textures[i].Height;
                area += (long)textures[i].Width * textures[i].Height;
                row_width = Math.Max(row_width, textures[i].Width);
            }
            Array.Sort(heights, order);

            // Rows about as wide as a square holding every input
            row_width = Math.Max(row_width, (int)Math.Ceiling(Math.Sqrt(area)));

            // For example, inputs 4x10, 8x8 and 12x6 give an area of 176 and a row width of 14.
            // They go to (0,0), (4,0) and (0,10), and the size is 12x16.
            int x = 0, y = 0, row_height = 0;
            size = Size.Empty;
            for (int i = 0; i < order.Length; i++)
            {
                Texture texture = textures[order[i]];
                if (x + texture.Width > row_width)
                {
                    x = 0;
                    y += row_height;
                    row_height = 0;
                }

                Positions[order[i]] = new Point(x, y);
                x += texture.Width;
                row_height = Math.Max(row_height, texture.Height);
                // The size follows the furthest row end and the lowest bottom so far.
                size = new Size(Math.Max(size.Width, x), Math.Max(size.Height, y + texture.Height));
            }
        }
    }
}
