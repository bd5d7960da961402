using System;
using System.Runtime.InteropServices;

namespace solneVo.Audio {
    /// <summary>
    /// WAVEFORMATEX: the format handed to waveOutOpen and read from a wave file.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public class WaveFormat {
        public short wFormatTag;
        public short nChannels;
        public int nSamplesPerSec;
        public int nAvgBytesPerSec;
        public short nBlockAlign;
        public short wBitsPerSample;
        public short cbSize;

        /// <summary>
        /// PCM format. For example 44100 Hz, 16 bits, mono gives blocks of 2 bytes and 88200 bytes a second.
        /// </summary>
        public WaveFormat(int rate, int bits, int channels) {
            wFormatTag = 1; // WAVE_FORMAT_PCM
            nChannels = (short)channels;
            nSamplesPerSec = rate;
            wBitsPerSample = (short)bits;
            cbSize = 0;

            nBlockAlign = (short)(channels * (bits / 8));
            nAvgBytesPerSec = nSamplesPerSec * nBlockAlign;
        }
    }
}
