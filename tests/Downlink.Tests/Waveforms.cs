using System;
using System.IO;

namespace Agilent.BasebandStudio.N5103.Tests
{
    /// <summary>
    /// Writes waveform files and reads a carrier's samples back out of built frames.
    /// </summary>
    internal static class Waveforms
    {
        /// <summary>
        /// I, Q, I, Q... as signed 16-bit big-endian samples.
        /// </summary>
        public static string Write(string fileName, params int[] iq)
        {
            byte[] data = new byte[iq.Length * 2];
            for (int i=0; i<iq.Length; i++)
            {
                data[2 * i] = (byte)(iq[i] >> 8);
                data[2 * i + 1] = (byte)iq[i];
            }
            File.WriteAllBytes(fileName, data);
            return fileName;
        }

        /// <summary>
        /// The I (q = 0) or Q (q = 1) sample of a carrier at W/B in a basic frame.
        /// </summary>
        public static int Sample(byte[] frames, int wordSize, int basicFrame, int w, int b, int width, int q)
        {
            int value = 0;
            for (int j=0; j<width; j++)
            {
                int p = basicFrame * 16 * wordSize + w * wordSize + b + 2 * j + q;
                value |= ((frames[p / 8] >> (p % 8)) & 1) << j;
            }
            return value << (32 - width) >> (32 - width);
        }
    }
}
