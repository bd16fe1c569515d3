/*
 * Stores an RGBA image as 16 interleaved sub-images, each LZ4-compressed on its own, so a reader
 * can build a half- or quarter-size copy by decoding only 4 blocks or 1. Save premultiplies the
 * pixels, splits them with GetTextureData and writes an 80-byte header (timestamp, width, height,
 * 16 block offsets) followed by the blocks. Load reads that header, then its private overloads
 * decode the needed blocks and scatter their pixels into one output array. Data holds 4 bytes per
 * pixel, row by row, and the premultiplied flag stops the instance Premultiply from scaling the
 * colors twice.
 */
using LZ4;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using STVisual.IO;

using System;
using System.IO;
using System.Threading;

namespace Sweet_Transit.GameData
{
    public class CompressedImage
    {
        /// <summary>
        /// Images made by Load pass true, because Save premultiplies before writing anything.
        /// </summary>
        private bool premultiplied = false;

        public byte[] Data { get; private set; }

        /// <summary>
        /// Width and height of Data in pixels; for an image made by Load this is already divided by
        /// the downscale it was loaded with.
        /// </summary>
        public Point Original_scale { get; private set; }

        public CompressedImage(byte[] data, int width, int height, bool premultiplied)
        {
            Data = data;
            Original_scale = new Point(width, height);
            this.premultiplied = premultiplied;
        }

        public static CompressedImage Load(string path, int downscale)
        {
            FileStream stream = null;
            while (stream == null)
            {
                try
                {
                    // Retries every millisecond while opening fails with an IOException other than
                    // a missing file or directory, such as a sharing violation; missing paths
                    // throw to the caller.
                    stream = File.Open(path, FileMode.Open);
                }
                catch (IOException e) when (e is not FileNotFoundException and not DirectoryNotFoundException)
                {
                    Thread.Sleep(1);
                }
            }

            // The header is 80 bytes: an 8-byte timestamp, width and height as ints, then 16 int
            // block offsets, matching what Save writes.
            Span<byte> header = stackalloc byte[16 * 4 + 8 * 2];
            stream.Read(header);

            // Skips the timestamp, which loading does not use.
            int local_position = 8;

            Point original_scale = new Point(
                    ReadingStream.ReadInt(header, ref local_position),
                    ReadingStream.ReadInt(header, ref local_position));

            Span<int> offsets = stackalloc int[16];
            for (int i = 0; i < offsets.Length; i++)
            {
                offsets[i] = ReadingStream.ReadInt(header, ref local_position);
            }

            // Block offsets are relative to the end of the header, so the header length is passed
            // as the start.
            byte[] data = Load(offsets, stream, header.Length, original_scale, downscale);
            stream.Dispose();

            return new CompressedImage(data, original_scale.X / downscale, original_scale.Y / downscale, true);
        }

        private static byte[] Load(Span<int> offsets, FileStream stream, int start, Point original_scale, int downscale)
        {
            // Each of the 16 blocks holds every fourth pixel in both directions, so it is a
            // quarter of the width and height; a 64x32 image gives 16x8 blocks.
            Point block_size = new Point(original_scale.X / 4, original_scale.Y / 4);
            Point output_scale = new Point(original_scale.X / downscale, original_scale.Y / downscale);
            byte[] data = new byte[output_scale.X * output_scale.Y * 4];

            byte[] buffer = new byte[block_size.X * block_size.Y * 4];
            byte[] buffer_compressed = new byte[LZ4Codec.MaximumOutputLength(buffer.Length)];
            // Block i holds full-size pixels (4x + i % 4, 4y + i / 4). Downscale 2 needs blocks 0,
            // 2, 8 and 10, whose origins (0,0), (2,0), (0,2), (2,2) are every second pixel, placed
            // at stride 2. Downscale 4 needs only block 0. Any other downscale decodes nothing and
            // returns an all-zero array.
            switch (downscale)
            {
                case 1:
                    for (int i = 0; i < 16; i++)
                    {
                        Load(i, offsets, stream, start, buffer, buffer_compressed, data, 4, i % 4, i / 4, output_scale, block_size);
                    }
                    break;
                case 2:
                    int[] values = new int[] { 0, 2, 8, 10 };
                    for (int i = 0; i < values.Length; i++)
                    {
                        Load(values[i], offsets, stream, start, buffer, buffer_compressed, data, 2, i % 2, i / 2, output_scale, block_size);
                    }
                    break;
                case 4:
                    Load(0, offsets, stream, start, buffer, buffer_compressed, data, 1, 0, 0, output_scale, block_size);
                    break;
            }

            return data;
        }

        private static void Load(int i, Span<int> offsets, FileStream stream, int start, byte[] buffer, byte[] buffer_compressed, byte[] data,
            int jump, int offset_x, int offset_y, Point image_size, Point block_size)
        {

            // A block's length comes from the next offset; the last block has no next offset, so
            // it runs to the end of the file.
            stream.Position = offsets[i] + start;
            int length;
            if (i < 15)
            {
                length = offsets[i + 1] - offsets[i];
            }
            else
            {
                length = (int)(stream.Length - stream.Position);
            }

            stream.Read(buffer_compressed, 0, length);
            LZ4Codec.Decode(buffer_compressed, 0, length, buffer, 0, buffer.Length, false);

            for (int x = 0; x < block_size.X; x++)
            {
                for (int y = 0; y < block_size.Y; y++)
                {
                    // j walks the decoded block row by row, and i_n places that pixel at (x * jump
                    // + offset_x, y * jump + offset_y) in the output; with jump 4, block 5 (offset
                    // 1,1) sends block pixel (1,0) to output pixel (5,1).
                    int j = (x + y * block_size.X) * 4;
                    int i_n = (x * jump + offset_x + (y * jump + offset_y) * image_size.X) * 4;
                    data[i_n] = buffer[j];
                    data[i_n + 1] = buffer[j + 1];
                    data[i_n + 2] = buffer[j + 2];
                    data[i_n + 3] = buffer[j + 3];
                }
            }
        }

        /// <summary>
        /// Premultiplies Data in place before writing, so the caller's pixels change and later
        /// Premultiply calls do nothing.
        /// </summary>
        public void Save(string path, DateTime last_write_time)
        {
            if (!premultiplied) this.Premultiply();
            byte[][] bytes = GetTextureData();

            byte[] header = new byte[16 * 4 + 8 * 2];
            int count = 0;

            // The order here must match what Load reads: timestamp, width, height, then the
            // offsets.
            SavingStream.WriteValue(header, last_write_time.ToBinary(), ref count);
            SavingStream.WriteValue(header, Original_scale.X, ref count);
            SavingStream.WriteValue(header, Original_scale.Y, ref count);

            for (int i = 0, position = 0; i < bytes.Length; i++)
            {
                // Offsets are running totals of the compressed block lengths, starting at 0 just
                // after the header.
                SavingStream.WriteValue(header, position, ref count);
                position += bytes[i].Length;
            }

            using (FileStream stream = File.Create(path))
            {
                stream.Write(header, 0, header.Length);
                for (int i = 0; i < bytes.Length; i++)
                {
                    stream.Write(bytes[i], 0, bytes[i].Length);
                }
            }
        }

        private byte[][] GetTextureData()
        {
            var data = new byte[16][];
            Point block_size = new Point(Original_scale.X / 4, Original_scale.Y / 4);
            byte[] buffer = new byte[block_size.X * block_size.Y * 4];
            byte[] buffer_compressed = new byte[LZ4Codec.MaximumOutputLength(buffer.Length)];
            for (int i = 0; i < 16; i++)
            {
                // The reverse of the scatter in Load: block i gathers full-size pixels (4x + i %
                // 4, 4y + i / 4) into one contiguous buffer before compressing.
                int offset_x = i % 4, offset_y = i / 4;
                for (int x = 0; x < block_size.X; x++)
                {
                    for (int y = 0; y < block_size.Y; y++)
                    {
                        int i_n = (x * 4 + offset_x + (y * 4 + offset_y) * Original_scale.X) * 4;
                        int j = (x + y * block_size.X) * 4;
                        buffer[j] = Data[i_n];
                        buffer[j + 1] = Data[i_n + 1];
                        buffer[j + 2] = Data[i_n + 2];
                        buffer[j + 3] = Data[i_n + 3];
                    }
                }

                // Only the first length bytes of the shared output buffer belong to this block, so
                // they are copied into an array of exactly that size.
                int length = LZ4Codec.Encode(buffer, 0, buffer.Length, buffer_compressed, 0, buffer_compressed.Length);
                data[i] = new byte[length];
                Buffer.BlockCopy(buffer_compressed, 0, data[i], 0, length);
            }

            return data;
        }

        public void Premultiply()
        {
            if (premultiplied)
                return;
            premultiplied = true;
            Premultiply(Data);
        }

        public static void Premultiply(byte[] bytes)
        {
            for (int i = 0; i < bytes.Length; i += 4)
            {
                // Scales red, green and blue by alpha / 255 and truncates, leaving alpha
                // unchanged; red 200 with alpha 128 gives 200 * 0.502 = 100.4, stored as 100. The
                // array is read as 4 bytes per pixel.
                float multi = bytes[i + 3] / 255f;
                bytes[i] = (byte)(bytes[i] * multi);
                bytes[i + 1] = (byte)(bytes[i + 1] * multi);
                bytes[i + 2] = (byte)(bytes[i + 2] * multi);
            }
        }

        public Rgba32[] GetData(int downscale)
        {
            if (!premultiplied)
                Premultiply();
            // Nearest sampling: output pixel (x, y) reads source pixel (x * downscale, y *
            // downscale). With width 8 and downscale 2, (3,1) reads byte 88, which is pixel (6,2).
            // Sizes truncate, so width 9 at downscale 2 gives 4 columns.
            int width = Original_scale.X / downscale, height = Original_scale.Y / downscale;
            Rgba32[] bytes = new Rgba32[width * height];
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    int i = x + y * width, i_n = (x + y * Original_scale.X) * 4 * downscale;
                    bytes[i] = new Rgba32(Data[i_n], Data[i_n + 1], Data[i_n + 2], Data[i_n + 3]);
                }
            }

            return bytes;
        }
    }
}
