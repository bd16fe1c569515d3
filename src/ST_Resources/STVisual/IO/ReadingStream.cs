/*
 * Loads a whole file and reads little-endian 32-bit integers from it, and each read advances the
 * shared position pos.
 */
using System;
using System.Buffers.Binary;
using System.IO;

namespace STVisual.IO
{
    /// <summary>
    /// Whole file in memory, read little-endian from pos
    /// </summary>
    public class ReadingStream
    {
        private byte[] data;

        public int pos;

        public ReadingStream(string path)
        {
            data = File.ReadAllBytes(path);
        }

        public byte[] GetData()
        {
            return data;
        }

        /// <summary>
        /// Each conversion to int consumes the next four bytes at pos, so int w = stream; int h =
        /// stream; reads two values in order.
        /// </summary>
        public static implicit operator int(ReadingStream stream)
        {
            return ReadInt(stream.data, ref stream.pos);
        }

        public static int ReadInt(ReadOnlySpan<byte> data, ref int position)
        {
            // Slice and the read throw when fewer than four bytes remain after position.
            int value = BinaryPrimitives.ReadInt32LittleEndian(data.Slice(position));
            position += 4;
            return value;
        }
    }
}
