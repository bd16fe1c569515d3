using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;

using System;

namespace STVisual.Image
{
    /// <summary>
    /// Image as colors, row by row
    /// </summary>
    public class Texture
    {
        public int Width { get; protected set; }
        public int Height { get; protected set; }
        public Rgba32[] Colors { get; protected set; }

        /// <summary>
        /// Part kept by Crop, in pixels of the uncropped image
        /// </summary>
        public RectangleF Content { get; private set; }

        /// <summary>
        /// Top left corner of Content, relative to the center of the uncropped image
        /// </summary>
        public PointF Offset { get; private set; }

        protected Texture()
        {
        }

        public Texture(int width, int height, Rgba32[] colors)
        {
            Width = width;
            Height = height;
            Colors = colors;
        }

        public void Save(string path)
        {
            // LoadPixelData needs at least Width * Height colors.
            using (var image = SixLabors.ImageSharp.Image.LoadPixelData(Colors, Width, Height))
            {
                image.SaveAsPng(path);
            }
        }

        /// <summary>
        /// Keeps the smallest rectangle that holds every pixel with alpha above alpha_threshold
        /// </summary>
        public void Crop(int alpha_threshold)
        {
            // Min starts at the size and max at -1, so the first passing pixel sets all four;
            // max_x stays -1 only when none passes.
            int min_x = Width, min_y = Height, max_x = -1, max_y = -1;
            for (int y = 0; y < Height; y++)
            {
                for (int x = 0; x < Width; x++)
                {
                    // Strictly above: threshold 10 drops alpha 10, and -1 keeps every pixel.
                    if (Colors[x + y * Width].A > alpha_threshold)
                    {
                        min_x = Math.Min(min_x, x);
                        min_y = Math.Min(min_y, y);
                        max_x = Math.Max(max_x, x);
                        max_y = Math.Max(max_y, y);
                    }
                }
            }

            // Right and bottom are exclusive, hence + 1: columns 3 to 4 give width 2. With nothing
            // kept, all sizes become 0.
            Rectangle content = max_x == -1 ? Rectangle.Empty : Rectangle.FromLTRB(min_x, min_y, max_x + 1, max_y + 1);
            Rgba32[] colors = new Rgba32[content.Width * content.Height];
            for (int y = 0; y < content.Height; y++)
            {
                Array.Copy(Colors, content.X + (content.Y + y) * Width, colors, y * content.Width, content.Width);
            }

            Content = content;
            // Must read Width and Height before they are overwritten: 6x5 cropped at (3, 1) gives
            // (0, -1.5). A second Crop measures against the cropped image.
            Offset = new PointF(content.X - Width / 2f, content.Y - Height / 2f);
            Width = content.Width;
            Height = content.Height;
            Colors = colors;
        }
    }
}
