using System;

namespace solneVo.Audio {
    /// <summary>
    /// IAudioPlayer on the waveOut device. WaveOutPlayerImpl starts playing when it is constructed
    /// and takes its fill callback then, so each Play opens a new one and Stop disposes it.
    /// </summary>
    public class WaveOutPlayer : IAudioPlayer {
        // Each buffer holds 2048 sample frames (about 46 ms at 44100 Hz); four of them are queued.
        private const int BufferFrames = 2048;
        private const int BufferCount = 4;

        private readonly WaveFormat m_Format;
        private WaveOutPlayerImpl m_Player;

        public WaveOutPlayer(int sampleRate, int bits, int channels) {
            m_Format = new WaveFormat(sampleRate, bits, channels);
        }
        ~WaveOutPlayer() {
            Dispose();
        }
        public void Dispose() {
            Stop();
            GC.SuppressFinalize(this);
        }

        public int SamplingRate {
            get { return m_Format.nSamplesPerSec; }
        }
        public int BitsPerSample {
            get { return m_Format.wBitsPerSample; }
        }
        public int Channels {
            get { return m_Format.nChannels; }
        }
        public int GetBufferedSize() {
            WaveOutPlayerImpl player = m_Player;
            return (player != null) ? player.GetBufferedSize() : 0;
        }

        public void Play(PullAudioCallback onAudioData) {
            Stop();
            m_Player = new WaveOutPlayerImpl(0, m_Format, BufferFrames * m_Format.nBlockAlign, BufferCount, onAudioData);
        }
        public void Stop() {
            if (m_Player != null) {
                m_Player.Dispose();
                m_Player = null;
            }
        }
    }
}
