using System;
using System.Threading;
using System.Runtime.InteropServices;

namespace solneVo.Audio {
    /// <summary>
    /// One buffer of a waveOut ring: its data and header live in unmanaged memory, because the
    /// device reads the data and sets the header's flags while it plays.
    /// </summary>
    public class WaveOutBuffer : IDisposable {
        public WaveOutBuffer NextBuffer;
        /// <summary>
        /// Set by the fill callback on the last buffer: the player waits until it has played and stops.
        /// </summary>
        public bool stopIt;

        private static readonly int HeaderSize = Marshal.SizeOf(typeof(WaveNative.WaveHdr));
        private static readonly int FlagsOffset = (int)Marshal.OffsetOf(typeof(WaveNative.WaveHdr), "dwFlags");

        private IntPtr m_WaveOut;
        private IntPtr m_Header;
        private IntPtr m_Data;
        private int m_Size;
        private bool m_Playing;

        public WaveOutBuffer(IntPtr hWaveOut, int size) {
            m_WaveOut = hWaveOut;
            m_Size = size;
            m_Data = Marshal.AllocHGlobal(size);

            WaveNative.WaveHdr header = new WaveNative.WaveHdr();
            header.lpData = m_Data;
            header.dwBufferLength = size;
            m_Header = Marshal.AllocHGlobal(HeaderSize);
            Marshal.StructureToPtr(header, m_Header, false);

            WaveNative.waveOutPrepareHeader(m_WaveOut, m_Header, HeaderSize);
        }
        public void Dispose() {
            if (m_Header != IntPtr.Zero) {
                WaveNative.waveOutUnprepareHeader(m_WaveOut, m_Header, HeaderSize);
                Marshal.FreeHGlobal(m_Header);
                m_Header = IntPtr.Zero;
            }
            if (m_Data != IntPtr.Zero) {
                Marshal.FreeHGlobal(m_Data);
                m_Data = IntPtr.Zero;
            }
        }

        public int Size {
            get { return m_Size; }
        }
        public IntPtr Data {
            get { return m_Data; }
        }
        /// <summary>
        /// Bytes of this buffer written to the device and not yet played.
        /// </summary>
        public int Buffered {
            get { return (m_Playing && !Done) ? m_Size : 0; }
        }
        private bool Done {
            get { return (Marshal.ReadInt32(m_Header, FlagsOffset) & WaveNative.WHDR_DONE) != 0; }
        }

        /// <summary>
        /// Queues the buffer on the device.
        /// </summary>
        public bool Play() {
            m_Playing = WaveNative.waveOutWrite(m_WaveOut, m_Header, HeaderSize) == WaveNative.MMSYSERR_NOERROR;
            return m_Playing;
        }
        /// <summary>
        /// Waits until the buffer has played. The device is opened without a callback, so this
        /// polls the header's WHDR_DONE flag; a buffer that was never played returns at once.
        /// </summary>
        public void WaitFor() {
            while (m_Playing && !Done) {
                Thread.Sleep(1);
            }
            m_Playing = false;
        }
    }
}
