/*
 * Test helpers that make a fresh temp folder, save an image built from a per-pixel color function,
 * load a PNG back into a flat pixel array with its size, and cut a rectangle out of such an array;
 * arrays here use index x + y * width.
 */
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;

using System;
using System.IO;

namespace ST_Resources.Tests
{
    internal static class TestFiles
    {
        public static string NewFolder()
        {
            // Guid format "N" gives 32 hex digits with no hyphens, so each call gets a new folder.
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "st_resources_" + Guid.NewGuid().ToString("N"))).FullName;
        }

        public static Rgba32[] WritePng(string path, int width, int height, Func<int, int, Rgba32> color)
        {
            Rgba32[] colors = new Rgba32[width * height];
            for (int i = 0; i < colors.Length; i++)
            {
                // Width 3, i = 4 gives x = 1, y = 1.
                colors[i] = color(i % width, i / width);
            }

            new STVisual.Image.Texture(width, height, colors).Save(path);
            return colors;
        }

        public static Rgba32[] ReadPng(string path, out Size size)
        {
            using (var image = SixLabors.ImageSharp.Image.Load<Rgba32>(path))
            {
                Rgba32[] colors = new Rgba32[image.Width * image.Height];
                image.CopyPixelDataTo(colors);
                size = image.Size();
                return colors;
            }
        }

        /// <summary>
        /// The pixels of a rectangle of an image, row by row
        /// </summary>
        public static Rgba32[] Region(Rgba32[] colors, int width, Rectangle rectangle)
        {
            Rgba32[] result = new Rgba32[rectangle.Width * rectangle.Height];
            for (int i = 0; i < result.Length; i++)
            {
                // Width 10, rectangle (2,3) size 4x2, i = 5 reads index 3 + 4 * 10 = 43; the
                // rectangle must lie inside the image.
                result[i] = colors[rectangle.X + i % rectangle.Width + (rectangle.Y + i / rectangle.Width) * width];
            }

            return result;
        }
    }
}
