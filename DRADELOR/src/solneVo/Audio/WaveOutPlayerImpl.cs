/*
 * Plays raw audio through the Windows waveOut API by keeping a circular chain of WaveOutBuffer
 * objects filled from a background thread. The constructor opens the device, reads its volume,
 * builds the chain and starts ThreadProc. ThreadProc loops: it advances to the next buffer and
 * waits on it, fills it from the pull callback or with silence, then plays it. The m_Thread object
 * doubles as the lock that guards each loop pass and the m_Finished flag. Dispose sets terminate,
 * waits until the loop reports Finished, resets the device, frees the buffers and closes the
 * handle.
 */
using System;
using System.Threading;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace solneVo.Audio {
    /// <summary>
    /// Raw wave player using WaveOut API call subsets.
    /// </summary>
    public class WaveOutPlayerImpl {
        private IntPtr m_WaveOut;
        private WaveOutBuffer m_Buffers;
        private WaveOutBuffer m_CurrentBuffer;
        private Thread m_Thread;
        private PullAudioCallback m_FillProc;
        private bool m_Finished;
        /// <summary>
        /// The byte that means silence: 128 for unsigned 8-bit PCM and 0 for signed 16-bit PCM.
        /// </summary>
        private byte m_zero;
        /// <summary>
        /// Set by Dispose, or by a buffer flagged stopIt, to end the fill loop after its current
        /// pass.
        /// </summary>
        private bool terminate;
        private bool m_Loop;
        private uint m_Volume;

        public WaveOutPlayerImpl(int device, WaveFormat format, int bufferSize, int bufferCount, PullAudioCallback fillProc) {
            m_zero = (format.wBitsPerSample == 8) ? (byte)128 : (byte)0;
            m_FillProc = fillProc;
            // The device is opened with no callback. A failure code throws before any buffers or
            // threads exist.
            int result = WaveNative.waveOutOpen(out m_WaveOut, device, format, IntPtr.Zero, 0, 0);
            if (result != WaveNative.MMSYSERR_NOERROR)
                throw new Exception("WaveOutPlayerImpl : waveOutOpen failed with error " + result);
            // The device's current volume is read, stored in Volume and written back unchanged.
            uint vol;
            WaveNative.waveOutGetVolume(m_WaveOut, out vol);
            Volume = vol;
            WaveNative.waveOutSetVolume(m_WaveOut, Volume);
            AllocateBuffers(bufferSize, bufferCount);
            m_Thread = new Thread(new ThreadStart(ThreadProc));
            m_Thread.Start();
        }
        ~WaveOutPlayerImpl() {
            Dispose();
        }
        public IntPtr WaveOutHandle {
            get {
                return m_WaveOut;
            }
            set {
                m_WaveOut = value;
            }
        }
        public bool Loop {
            get {
                return m_Loop;
            }
            set {
                m_Loop = value;
            }
        }
        public uint Volume {
            get {
                return m_Volume;
            }
            set {
                m_Volume = value;
            }
        }
        public static int DeviceCount {
            get { return WaveNative.waveOutGetNumDevs(); }
        }

        public void Dispose() {
            // This runs only while the handle is open. A second call finds m_WaveOut zero and just
            // suppresses finalization.
            if (m_WaveOut != IntPtr.Zero && m_Thread != null) {
                try {
                    terminate = true;
                    // wait for last buffer to be playing
                    while (!Finished) {
                        Thread.Sleep(10);
                    }

                    m_FillProc = null;
                    // Resetting stops playback so that the buffers can be waited on and freed
                    // before the handle is closed.
                    WaveNative.waveOutReset(m_WaveOut);
                    WaitForAllBuffers();
                    FreeBuffers();
                    WaveNative.waveOutClose(m_WaveOut);
                }
                finally {
                    m_WaveOut = IntPtr.Zero;
                }
            }
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Walks the ring once, from the head back to the head, and sums each buffer's Buffered
        /// count.
        /// </summary>
        public int GetBufferedSize() {
            int buffered = 0;
            WaveOutBuffer buffer = m_Buffers;
            do {
                buffered += buffer.Buffered;
                buffer = buffer.NextBuffer;
            }
            while (buffer != m_Buffers);
            return buffered;
        }

        public bool Finished {
            get {
                bool finished;
                // This is the same lock the fill loop holds for each pass, so a read waits for the
                // current pass to end.
                Monitor.Enter(m_Thread);
                try {
                    finished = m_Finished;
                }
                finally {
                    Monitor.Exit(m_Thread);
                }
                return finished;
            }
            set {
                Monitor.Enter(m_Thread);
                try {
                    m_Finished = value;
                }
                finally {
                    Monitor.Exit(m_Thread);
                }
            }
        }
        #region Implementation
        /// <summary>
        /// Fills all buffers from the fill procedure.
        /// </summary>
        private void ThreadProc() {
            while (!terminate) {
                Monitor.Enter(m_Thread);
                try {
                    Advance();

                    if (m_FillProc != null) {
                        m_FillProc(m_CurrentBuffer, Loop);
                    }
                    else {
                        // With no callback, the buffer is filled with m_zero. For example, 16-bit
                        // audio gets all zero bytes.
                        byte silence = m_zero;
                        byte[] data = new byte[m_CurrentBuffer.Size];

                        for (int index = 0; index < data.Length; index++) {
                            data[index] = silence;
                        }

                        Marshal.Copy(data, 0, m_CurrentBuffer.Data, data.Length);
                    }

                    m_CurrentBuffer.Play();
                    // A buffer flagged stopIt is waited on until it finishes, and then the loop
                    // ends.
                    if (m_CurrentBuffer.stopIt) {
                        m_CurrentBuffer.WaitFor();
                        terminate = true;
                    }
                }
                finally {
                    Monitor.Exit(m_Thread);
                }
            }
            Finished = true;
            // terminate is cleared only after Finished is set.
            terminate = false;
        }
        /// <summary>
        /// Allocates a chain of buffers
        /// </summary>
        /// <param name="bufferSize"></param>
        /// <param name="bufferCount"></param>
        private void AllocateBuffers(int bufferSize, int bufferCount) {
            // Builds a singly linked ring. For a bufferCount of 3 it links A→B→C→A, and a count of
            // 0 or less leaves m_Buffers null. The finally block closes the ring even if a
            // constructor throws partway, so walks over it terminate.
            FreeBuffers();
            if (bufferCount > 0) {
                m_Buffers = new WaveOutBuffer(m_WaveOut, bufferSize);
                WaveOutBuffer Prev = m_Buffers;
                try {
                    for (int i = 1; i < bufferCount; i++) {
                        WaveOutBuffer buf = new WaveOutBuffer(m_WaveOut, bufferSize);
                        Prev.NextBuffer = buf;
                        Prev = buf;
                    }
                }
                finally {
                    Prev.NextBuffer = m_Buffers;
                }
            }
        }
        /// <summary>
        /// Frees the chain of buffers
        /// </summary>
        private void FreeBuffers() {
            m_CurrentBuffer = null;
            if (m_Buffers != null) {
                WaveOutBuffer first = m_Buffers;
                // The head is detached first, and each NextBuffer is read before its buffer is
                // disposed.
                m_Buffers = null;

                WaveOutBuffer current = first;
                do {
                    WaveOutBuffer next = current.NextBuffer;
                    current.Dispose();
                    current = next;
                }
                while (current != first);
            }
        }
        /// <summary>
        /// Goes to the next buffer in the chain.
        /// </summary>
        private void Advance() {
            // The first call starts at the head of the ring. The buffer is waited on before
            // ThreadProc refills it.
            m_CurrentBuffer = (m_CurrentBuffer == null) ? m_Buffers : m_CurrentBuffer.NextBuffer;
            m_CurrentBuffer.WaitFor();
        }
        private void WaitForAllBuffers() {
            if (m_Buffers != null) {
                for (WaveOutBuffer buf = m_Buffers; buf.NextBuffer != m_Buffers; buf = buf.NextBuffer) {
                    buf.WaitFor();
                }
            }
        }
        #endregion
    }
}
