/*
 * Lays out the inputs in a grid of equal cells, as wide as the widest input and as tall as the
 * tallest, filling each row with variations cells.
 */
using SixLabors.ImageSharp;
using STVisual.DefReader;
using System;

namespace STSpritePacker.Sprites
{
    /// <summary>
    /// Places inputs in equal cells the size of the largest input, variations cells to a row
    /// </summary>
    public class SpriteSheeter : SpritePacker
    {
        private int variations;

        public SpriteSheeter(Texture[] textures, DefValueArray definition) : base(textures)
        {
            // Looked up through parents and fallback arrays too. Without variations, 8 inputs with
            // directions = 2 give 4 to a row, and with neither value all inputs go in one row.
            variations = definition.GetInt("variations", -1);
            if (variations == -1)
            {
                int directions = definition.GetInt("directions", -1);
                variations = directions == -1 ? textures.Length : textures.Length / directions;
            }
        }

        public override void Generate()
        {
            Size cell = Size.Empty;
            for (int i = 0; i < textures.Length; i++)
            {
                cell = new Size(Math.Max(cell.Width, textures[i].Width), Math.Max(cell.Height, textures[i].Height));
            }

            for (int i = 0; i < textures.Length; i++)
            {
                Positions[i] = new Point(i % variations * cell.Width, i / variations * cell.Height);
            }

            // Rows are rounded up, so 5 inputs at 2 to a row give 3 rows. The width uses fewer
            // cells when there are fewer inputs than variations.
            int rows = (textures.Length + variations - 1) / variations;
            size = new Size(Math.Min(variations, textures.Length) * cell.Width, rows * cell.Height);
        }
    }
}
