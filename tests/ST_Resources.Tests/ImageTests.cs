/*
 * Tests the image conversions of MainOperations and CompressedImage on small random images: PNG to
 * .rsw and back, a hand-built .rsu decoded to PNG, and Texture.Crop. Random uses fixed seeds, and
 * the expected colors are the ones that were written.
 */
using LZ4;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using STSpritePacker;
using Sweet_Transit.GameData;

using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Xunit;

namespace ST_Resources.Tests
{
    public class ImageTests
    {
        private static Rgba32 RandomColor(Random random)
        {
            return new Rgba32((byte)random.Next(256), (byte)random.Next(256), (byte)random.Next(256), (byte)random.Next(256));
        }

        [Fact]
        public void PngToRswAndBack()
        {
            string folder = TestFiles.NewFolder();
            Random random = new Random(1);
            Rgba32[] colors = TestFiles.WritePng(Path.Combine(folder, "image.png"), 8, 8, (x, y) => RandomColor(random));

            // The PNG is deleted after compressing, so the PNG compared below can only come from
            // the .rsw.
            MainOperations.CompressPNG(Path.Combine(folder, "image.png"));
            File.Delete(Path.Combine(folder, "image.png"));
            MainOperations.DecompressRSW(Path.Combine(folder, "image.rsw"));

            Assert.Equal(colors, TestFiles.ReadPng(Path.Combine(folder, "image.png"), out Size size));
            Assert.Equal(new Size(8, 8), size);

            // Half scale keeps every second pixel
            CompressedImage half = CompressedImage.Load(Path.Combine(folder, "image.rsw"), 2);
            Assert.Equal(new Point(4, 4), half.Original_scale);
            for (int i = 0; i < 16; i++)
            {
                // Pixel i of the 4x4 result is column i % 4, row i / 4, and it comes from the
                // source pixel at twice those. For example, i = 5 reads (2, 2), which is index 2 +
                // 16 = 18.
                Rgba32 color = colors[i % 4 * 2 + i / 4 * 16];
                // Data holds the bytes R, G, B, A for each pixel.
                Assert.Equal(new byte[] { color.R, color.G, color.B, color.A }, half.Data.AsSpan(i * 4, 4).ToArray());
            }

            // A missing file throws instead of being waited for
            Task missing = Task.Run(() => MainOperations.DecompressRSW(Path.Combine(folder, "missing.rsw")));
            // A call that hung would make Wait return false after 10 seconds and fail the
            // assertion. A throw arrives wrapped in an AggregateException.
            Assert.IsType<FileNotFoundException>(Assert.Throws<AggregateException>(() => missing.Wait(TimeSpan.FromSeconds(10))).InnerException);
        }

        [Fact]
        public void RsuToPng()
        {
            string path = Path.Combine(TestFiles.NewFolder(), "image.rsu");
            Random random = new Random(2);
            Rgba32[] colors = new Rgba32[5 * 3];
            for (int i = 0; i < colors.Length; i++) colors[i] = RandomColor(random);

            // Rgba32 is laid out as R, G, B, A bytes, so this gives the raw pixel bytes.
            byte[] bytes = MemoryMarshal.AsBytes(colors.AsSpan()).ToArray();
            byte[] block = new byte[LZ4Codec.MaximumOutputLength(bytes.Length)];
            int length = LZ4Codec.Encode(bytes, 0, bytes.Length, block, 0, block.Length);
            using (BinaryWriter writer = new BinaryWriter(File.Create(path)))
            {
                // Layout: width, height and compressed length as little-endian ints, then the LZ4
                // block.
                writer.Write(5);
                writer.Write(3);
                writer.Write(length);
                writer.Write(block, 0, length);
            }

            MainOperations.DecompressRSU(path);

            Assert.Equal(colors, TestFiles.ReadPng(Path.ChangeExtension(path, ".png"), out Size size));
            Assert.Equal(new Size(5, 3), size);
        }

        [Fact]
        public void CropKeepsPixelsAboveThreshold()
        {
            // 6x5, opaque 2x2 at (3, 1), alpha 10 at (1, 3), transparent elsewhere
            Rgba32[] colors = new Rgba32[30];
            // The index is x + y * 6, so these are (3,1), (4,1), (3,2) and (4,2).
            colors[3 + 6] = colors[4 + 6] = colors[3 + 12] = colors[4 + 12] = new Rgba32(255, 0, 0, 255);
            colors[1 + 18] = new Rgba32(0, 255, 0, 10);

            var texture = new STVisual.Image.Texture(6, 5, colors);
            // Alpha must be above the threshold, so the alpha 10 pixel is dropped.
            texture.Crop(10);
            Assert.Equal(new RectangleF(3, 1, 2, 2), texture.Content);
            // The offset is (3 - 6 / 2, 1 - 5 / 2) = (0, -1.5).
            Assert.Equal(new PointF(0, -1.5f), texture.Offset);
            Assert.Equal(2, texture.Width);
            Assert.Equal(2, texture.Height);
            Assert.All(texture.Colors, color => Assert.Equal(new Rgba32(255, 0, 0, 255), color));

            texture = new STVisual.Image.Texture(6, 5, colors);
            // Every alpha, 0 included, is above -1, so nothing is cut.
            texture.Crop(-1);
            Assert.Equal(new RectangleF(0, 0, 6, 5), texture.Content);
            Assert.Equal(colors, texture.Colors);

            texture = new STVisual.Image.Texture(6, 5, new Rgba32[30]);
            // No alpha is above 0, so Content is empty and no pixels remain.
            texture.Crop(0);
            Assert.Equal(0, texture.Width * texture.Height);
        }
    }
}
