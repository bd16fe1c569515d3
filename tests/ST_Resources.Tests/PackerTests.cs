/*
 * Runs task files through MainOperations.RunBasedOnPath with two worker threads and checks the
 * .stsi and .png files they write. It also checks the report for a missing input and the paths
 * that PathParser.GetPaths gives. Each task's <dir> is resolved from a settings file whose dir
 * value is the test folder.
 */
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using STSpritePacker;
using STVisual.DefReader;
using STVisual.Threading;

using System;
using System.IO;
using System.Text;
using Xunit;

namespace ST_Resources.Tests
{
    public class PackerTests
    {
        private static DefValueArray WriteSettings(string folder)
        {
            // Makes <dir> in task paths stand for the test folder.
            File.WriteAllText(Path.Combine(folder, "settings"), "dir = " + folder + ";");
            return DefValueParser.Get(Path.Combine(folder, "settings"));
        }

        private static void RunTask(string folder, string task)
        {
            File.WriteAllText(Path.Combine(folder, "task.stsp"), task);
            ThreadWorkers workers = new ThreadWorkers(2);
            MainOperations.RunBasedOnPath(Path.Combine(folder, "task.stsp"), WriteSettings(folder), workers);
            // Joins the workers, which first finish any queued work.
            workers.Kill();
        }

        /// <summary>
        /// Checks the header of an .stsi, and that each sprite's rectangle in its PNG holds expected[i]; returns each sprite's x, y and offset
        /// </summary>
        private static float[][] CheckInfo(string path, string png, int variations, int directions, Rgba32[][] expected)
        {
            using (BinaryReader reader = new BinaryReader(File.OpenRead(path)))
            {
                // Header: an int 1, the PNG path as a length and UTF-8 bytes, variations,
                // directions, and the scale from the task.
                Assert.Equal(1, reader.ReadInt32());
                Assert.Equal(png, Encoding.UTF8.GetString(reader.ReadBytes(reader.ReadInt32())));
                Assert.Equal(variations, reader.ReadInt32());
                Assert.Equal(directions, reader.ReadInt32());
                Assert.Equal(0.5f, reader.ReadSingle());

                Rgba32[] output = TestFiles.ReadPng(png, out Size size);
                float[][] sprites = new float[expected.Length][];
                for (int i = 0; i < expected.Length; i++)
                {
                    // For each sprite: the x, y, width and height of its rectangle in the PNG,
                    // then two floats for its offset.
                    Rectangle bounds = new Rectangle(reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32());
                    Assert.Equal(expected[i], TestFiles.Region(output, size.Width, bounds));
                    sprites[i] = new float[] { bounds.X, bounds.Y, reader.ReadSingle(), reader.ReadSingle() };
                }
                // No bytes may follow the last sprite.
                Assert.Equal(reader.BaseStream.Length, reader.BaseStream.Position);
                return sprites;
            }
        }

        [Fact]
        public void TaskFilePacksAtlasAndSpriteSheet()
        {
            string folder = TestFiles.NewFolder();
            Random random = new Random(3);

            // Frames of varied sizes, each a colour of its own inside a transparent border of 1
            Rgba32[][] frames = new Rgba32[3][];
            for (int i = 0; i < 3; i++)
            {
                // The sizes are 6x12, 10x10 and 14x8. With the border cut off, the expected
                // sprites are 4x10, 8x8 and 12x6.
                int width = 6 + 4 * i, height = 12 - 2 * i;
                Rgba32 color = new Rgba32((byte)(80 * i), 200, 100, 255);
                TestFiles.WritePng(Path.Combine(folder, "f_" + (i + 1) + ".png"), width, height,
                    (x, y) => x > 0 && y > 0 && x < width - 1 && y < height - 1 ? color : new Rgba32(0, 0, 0, 0));
                frames[i] = new Rgba32[(width - 2) * (height - 2)];
                Array.Fill(frames[i], color);
            }

            Rgba32[][] cells = new Rgba32[4][];
            for (int i = 0; i < 4; i++)
            {
                cells[i] = TestFiles.WritePng(Path.Combine(folder, "s_" + (i + 1) + ".png"), 3 + i, 6 - i,
                    (x, y) => new Rgba32((byte)random.Next(256), (byte)random.Next(256), (byte)random.Next(256), (byte)random.Next(256)));
            }

            // f_1|3 and s_1|4 are ranges for f_1 to f_3 and s_1 to s_4. Whole has no pack,
            // alpha_threshold or offset.
            RunTask(folder,
                "scale = 0.5;\n" +
                "Atlas\n{\n    input = <dir>/f_1|3.png;\n    output = <dir>/atlas;\n    alpha_threshold = 0;\n    offset = 1.5, -2;\n}\n" +
                "Sheet\n{\n    pack = SpriteSheet;\n    input = <dir>/s_1|4.png;\n    output = <dir>/sheet;\n    variations = 2;\n}\n" +
                "Whole\n{\n    input = <dir>/f_1.png;\n    output = <dir>/whole;\n}\n");

            float[][] atlas = CheckInfo(Path.Combine(folder, "atlas.stsi"), Path.Combine(folder, "atlas.png"), 3, 1, frames);
            for (int i = 0; i < 3; i++)
            {
                // The offset is the crop's top left relative to the center, plus the task offset.
                // For i = 0, that is 1 - 6 / 2 + 1.5 = -0.5 and 1 - 12 / 2 - 2 = -7.
                Assert.Equal(new float[] { 1 - (6 + 4 * i) / 2f + 1.5f, 1 - (12 - 2 * i) / 2f - 2 }, atlas[i][2..]);
            }

            // The same file without alpha_threshold and offset is not the Atlas's cropped sprite
            float[][] whole = CheckInfo(Path.Combine(folder, "whole.stsi"), Path.Combine(folder, "whole.png"), 1, 1,
                new[] { TestFiles.ReadPng(Path.Combine(folder, "f_1.png"), out _) });
            // Without cropping, the offset is minus half the size: -6 / 2 and -12 / 2.
            Assert.Equal(new float[] { -3, -6 }, whole[0][2..]);

            // variations = 2 over four inputs gives 2 directions in the header.
            float[][] sheet = CheckInfo(Path.Combine(folder, "sheet.stsi"), Path.Combine(folder, "sheet.png"), 2, 2, cells);
            for (int i = 0; i < 4; i++)
            {
                // Cells are 6x6, from the widest and the tallest of the 3x6 to 6x3 inputs, two to
                // a row.
                Assert.Equal(new float[] { i % 2 * 6, i / 2 * 6 }, sheet[i][..2]);
            }
        }

        [Fact]
        public void MissingInputIsReportedAndNothingIsWritten()
        {
            string folder = TestFiles.NewFolder();
            StringWriter console = new StringWriter();
            TextWriter old_console = Console.Out;
            // Console output is captured to check the report, and it is put back in finally so
            // that a failure leaves Console.Out as it was.
            Console.SetOut(console);
            try
            {
                RunTask(folder, "Atlas { input = <dir>/missing.png; output = <dir>/atlas; }");
            }
            finally
            {
                Console.SetOut(old_console);
            }

            Assert.Contains("File was not found " + folder + "/missing.png", console.ToString());
            Assert.False(File.Exists(Path.Combine(folder, "atlas.png")));
        }

        [Fact]
        public void GetPathsResolvesRelativePathsRangesAndVariables()
        {
            DefValueArray settings = new DefValueArray();
            // A leading double backslash makes a path relative to /work, .. drops the segment
            // before it, and leading spaces are removed. 09|10 keeps two digits.
            Assert.Equal(new[] { "/work\\a.png", "/work\\b\\d.png", "/d/frame_09.png", "/d/frame_10.png" },
                PathParser.GetPaths(new[] { "\\\\sprites\\..\\a.png", "\\\\a\\..\\b\\c\\..\\d.png", " /d/frame_09|10.png" }, "/work", settings));

            // An empty settings array has no dir, so <dir> throws.
            Exception exception = Assert.ThrowsAny<Exception>(() => PathParser.GetPaths(new[] { "<dir>/a.png" }, "/work", settings));
            Assert.Contains("dir variable was not found", exception.Message);
        }
    }
}
