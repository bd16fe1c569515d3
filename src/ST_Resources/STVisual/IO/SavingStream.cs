/*
 * Builds a binary record in memory. The + operators append little-endian 32-bit values and
 * length-prefixed UTF-8 strings, growing the buffer as needed, and Write sends the filled part to
 * a stream. The operators change and return the same instance, so stream += value is the way to
 * use them.
 */
using System;
using System.Buffers.Binary;
using System.IO;
using System.Text;

namespace STVisual.IO
{
    /// <summary>
    /// Growing buffer that values are appended to little-endian, then written to a stream
    /// </summary>
    public class SavingStream
    {
        private byte[] buffer;
        private int count;

        public SavingStream(int capacity)
        {
            buffer = new byte[capacity];
        }

        private void Reserve(int length)
        {
            if (count + length > buffer.Length)
            {
                // Doubles the buffer, or grows it to fit exactly if that is larger: with capacity
                // 0, adding 4 bytes gives 4, and the next 4 bytes give 8.
                Array.Resize(ref buffer, Math.Max(buffer.Length * 2, count + length));
            }
        }

        public static SavingStream operator +(SavingStream stream, int value)
        {
            stream.Reserve(4);
            WriteValue(stream.buffer, value, ref stream.count);
            return stream;
        }

        public static SavingStream operator +(SavingStream stream, float value)
        {
            // Stores the float's bits unchanged as an int.
            return stream + BitConverter.SingleToInt32Bits(value);
        }

        public static SavingStream operator +(SavingStream stream, string value)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(value);
            // The length in bytes, not in characters, comes first, so a reader can take the string
            // with one read.
            stream += bytes.Length;
            stream.Reserve(bytes.Length);
            Buffer.BlockCopy(bytes, 0, stream.buffer, stream.count, bytes.Length);
            stream.count += bytes.Length;
            return stream;
        }

        public void Write(Stream stream)
        {
            // Writes only the count bytes filled so far, not the spare capacity.
            stream.Write(buffer, 0, count);
        }

        /// <summary>
        /// Writes into the given array without growing it, so the caller must leave eight bytes of
        /// room from position.
        /// </summary>
        public static void WriteValue(byte[] buffer, long value, ref int position)
        {
            BinaryPrimitives.WriteInt64LittleEndian(buffer.AsSpan(position), value);
            position += 8;
        }

        public static void WriteValue(byte[] buffer, int value, ref int position)
        {
            BinaryPrimitives.WriteInt32LittleEndian(buffer.AsSpan(position), value);
            position += 4;
        }
    }
}
