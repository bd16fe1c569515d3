using LZ4;
using Sweet_Transit.GameData;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using STVisual.DefReader;
using STVisual.Image;
using STVisual.IO;
using STVisual.Threading;

using System;
using System.Runtime.InteropServices;

namespace STSpritePacker
{
    public static class MainOperations
    {
        /// <summary>
        /// Selects the operation by case-sensitive file extension. Any other extension is ignored
        /// without a message.
        /// </summary>
        public static void RunBasedOnPath(string path, DefValueArray local_settings, ThreadWorkers workers)
        {
            if (path.EndsWith(".stsp"))
            {
                RunTaskFile(path, local_settings, workers);
            }
            else if (path.EndsWith(".rsw"))
            {
                DecompressRSW(path);
            }
            else if (path.EndsWith(".png"))
            {
                CompressPNG(path);
            }
            else if (path.EndsWith(".rsu"))
            {
                DecompressRSU(path);
            }
        }

        public static void RunTaskFile(string path, DefValueArray local_settings, ThreadWorkers workers)
        {
            TaskFile task = new TaskFile(path, local_settings, workers);
            task.Run(workers);
        }

        /// <summary>
        /// Replace changes every ".rsw" in the path, including any in directory names.
        /// </summary>
        public static void DecompressRSW(string path)
        {
            CompressedImage image = CompressedImage.Load(path, 1);
            Texture t = new Texture(image.Original_scale.X, image.Original_scale.Y, image.GetData(1));
            t.Save(path.Replace(".rsw", ".png"));
        }

        /// <summary>
        /// An .rsu file holds the ints width, height and compressed length, followed by LZ4 data.
        /// Each implicit conversion reads the next int, so the order of these three lines matters.
        /// </summary>
        public static void DecompressRSU(string path)
        {
            var reader = new ReadingStream(path);

            int width = reader;
            int height = reader;
            int length = reader;

            byte[] data = LZ4Codec.Decode(reader.GetData(), reader.pos, length, width * height * 4);

            // The cast reinterprets the bytes as pixels without copying; ToArray then makes the
            // copy.
            var colors = MemoryMarshal.Cast<byte, Rgba32>(data);

            Texture t = new Texture(width, height, colors.ToArray());
            t.Save(path.Replace(".rsu", ".png"));
        }

        /// <summary>
        /// Pixels are stored as R, G, B, A. Marking the image premultiplied stops Save from
        /// altering the colors, so they are written exactly as they are in the PNG.
        /// </summary>
        public static void CompressPNG(string path)
        {
            using (var file = Image.Load<Rgba32>(path))
            {
                byte[] data = new byte[file.Width * file.Height * 4];
                var colors = new Rgba32[file.Width * file.Height];
                file.CopyPixelDataTo(colors);

                for (int i = 0; i < colors.Length; i++)
                {
                    data[i * 4] = colors[i].R;
                    data[i * 4 + 1] = colors[i].G;
                    data[i * 4 + 2] = colors[i].B;
                    data[i * 4 + 3] = colors[i].A;
                }

                CompressedImage image = new CompressedImage(data, file.Width, file.Height, true);
                image.Save(path.Replace(".png", ".rsw"), DateTime.Now);
            }
        }
    }
}
