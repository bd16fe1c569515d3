// Stand-in for the lz4net package's LZ4.LZ4Codec, which no registry here serves.
// It holds only the members that ST_Resources calls and hands the work to K4os.Compression.LZ4,
// which reads and writes the same raw LZ4 block format.
using System;

namespace LZ4
{
    public static class LZ4Codec
    {
        public static int MaximumOutputLength(int inputLength)
        {
            return K4os.Compression.LZ4.LZ4Codec.MaximumOutputSize(inputLength);
        }

        public static int Encode(byte[] input, int inputOffset, int inputLength, byte[] output, int outputOffset, int outputLength)
        {
            return K4os.Compression.LZ4.LZ4Codec.Encode(input, inputOffset, inputLength, output, outputOffset, outputLength);
        }

        public static int Decode(byte[] input, int inputOffset, int inputLength, byte[] output, int outputOffset, int outputLength, bool knownOutputLength)
        {
            int length = K4os.Compression.LZ4.LZ4Codec.Decode(input, inputOffset, inputLength, output, outputOffset, outputLength);
            if (length < 0)
            {
                throw new ArgumentException("LZ4 block is corrupt");
            }

            return length;
        }

        public static byte[] Decode(byte[] input, int inputOffset, int inputLength, int outputLength)
        {
            byte[] output = new byte[outputLength];
            Decode(input, inputOffset, inputLength, output, 0, outputLength, true);
            return output;
        }
    }
}
