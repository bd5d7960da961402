/*
 * Declares the coredll waveOut functions and the WAVEHDR layout they take, so managed code can
 * open an output device, queue buffers to it and close it. Buffers are passed as an IntPtr to a
 * WaveHdr held in unmanaged memory, because the device keeps reading the header and updating
 * dwFlags after the call returns. A header is prepared before it is written and unprepared once
 * WHDR_DONE is set. Every call returns an MMSYSERR code.
 */
using System;
using System.Runtime.InteropServices;

namespace solneVo.Audio {
    /// <summary>
    /// The waveOut calls of coredll, the Windows CE core library.
    /// </summary>
    public class WaveNative {
        /// <summary>
        /// Every call below returns this value on success. Any other value is an error code.
        /// </summary>
        public const int MMSYSERR_NOERROR = 0;

        // Flags of WaveHdr.dwFlags: the device sets WHDR_DONE once a written buffer has played.
        public const int WHDR_DONE = 0x00000001;
        /// <summary>
        /// Set by waveOutPrepareHeader. It must be present before waveOutWrite accepts the header.
        /// </summary>
        public const int WHDR_PREPARED = 0x00000002;
        /// <summary>
        /// Set while the header waits in the device queue or is playing.
        /// </summary>
        public const int WHDR_INQUEUE = 0x00000010;

        /// <summary>
        /// WAVEHDR: one buffer handed to the device.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct WaveHdr {
            /// <summary>
            /// The fields keep the native WAVEHDR order and pointer-sized members, since the struct
            /// is marshalled sequentially.
            /// </summary>
            public IntPtr lpData;
            public int dwBufferLength;
            public int dwBytesRecorded;
            public IntPtr dwUser;
            public int dwFlags;
            public int dwLoops;
            public IntPtr lpNext;
            public IntPtr reserved;
        }

        [DllImport("coredll.dll")]
        public static extern int waveOutGetNumDevs();
        [DllImport("coredll.dll")]
        public static extern int waveOutOpen(out IntPtr hWaveOut, int uDeviceID, WaveFormat lpFormat, IntPtr dwCallback, int dwInstance, int dwFlags);
        [DllImport("coredll.dll")]
        public static extern int waveOutPrepareHeader(IntPtr hWaveOut, IntPtr lpWaveOutHdr, int uSize);
        [DllImport("coredll.dll")]
        public static extern int waveOutUnprepareHeader(IntPtr hWaveOut, IntPtr lpWaveOutHdr, int uSize);
        [DllImport("coredll.dll")]
        public static extern int waveOutWrite(IntPtr hWaveOut, IntPtr lpWaveOutHdr, int uSize);
        [DllImport("coredll.dll")]
        public static extern int waveOutReset(IntPtr hWaveOut);
        [DllImport("coredll.dll")]
        public static extern int waveOutClose(IntPtr hWaveOut);
        /// <summary>
        /// The low word holds the left channel volume and the high word holds the right.
        /// </summary>
        [DllImport("coredll.dll")]
        public static extern int waveOutGetVolume(IntPtr hWaveOut, out uint dwVolume);
        [DllImport("coredll.dll")]
        public static extern int waveOutSetVolume(IntPtr hWaveOut, uint dwVolume);
    }
}
