using System;
using solneVo.Audio;

namespace solneVo.WCE {
    /// <summary>
    /// The volume of the sound device.
    /// </summary>
    public static class SystemSound {
        /// <summary>
        /// Volume in percent. waveOutGetVolume/SetVolume on device 0 hold the left channel in the
        /// low word and the right one in the high word, 0xFFFF being full; both are set alike.
        /// </summary>
        public static uint Volume {
            get {
                uint volume;
                WaveNative.waveOutGetVolume(IntPtr.Zero, out volume);
                return ((volume & 0xFFFF) * 100 + 0x7FFF) / 0xFFFF;
            }
            set {
                uint level = value * 0xFFFF / 100;
                WaveNative.waveOutSetVolume(IntPtr.Zero, (level << 16) | level);
            }
        }
    }
}
