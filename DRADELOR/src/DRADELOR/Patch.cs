using System;
using System.IO;
using System.Reflection;
using solneVo.Audio;

namespace DRADELOR {
    /// <summary>
    /// A patch consists of a set of pulse code modulated samples. This class
    /// encapsulates the handling and access to those samples.
    /// </summary>
    public class Patch : IDisposable {
        #region Constructors
        /// <summary>
        /// Constructs a patch from a PCM wav file.
        /// </summary>
        /// <param name="fileName">The name of the file containing the PCM samples.</param>
        public Patch(string fileName)
            : this(new FileStream(fileName, FileMode.Open, FileAccess.Read)) {
        }
        /// <summary>
        /// Samples live in a managed array, so Dispose and the finalizer have nothing to release.
        /// </summary>
        ~Patch() {
            Dispose();
        }
        public void Dispose() {
        }
        /// <summary>
        /// Constructor for direct loading of samples into a patch
        /// </summary>
        /// <param name="stream"></param>
        public Patch(Stream stream) {
            using (WaveStream waveStream = new WaveStream(stream)) {
                // Only format tag 1, uncompressed PCM, is accepted.
                if (waveStream.Format.wFormatTag != 0x01)
                    throw new Exception("Invalid sample format");

                byte[] wavData = new byte[waveStream.Length];

                waveStream.Read(wavData, 0, wavData.Length);

                // This counts frames, not bytes. For example, 16-bit stereo has nBlockAlign 4, so
                // 44100 bytes give 11025 frames.
                int samples = (int)waveStream.Length / waveStream.Format.nBlockAlign;
                bool stereo = waveStream.Format.nChannels == 2;
                bool align8 = waveStream.Format.wBitsPerSample == 8;

                mAudioData = new int[samples];

                BinaryReader br = new BinaryReader(new MemoryStream(wavData));
                try {
                    int destPos = 0;
                    for (int p = 0; p < samples; p++) {
                        // 8-bit samples are shifted to signed and scaled to the 16-bit range: byte
                        // 255 gives 127*256 = 32512, and byte 0 gives -32768.
                        mAudioData[destPos] = align8 ? 256 * (br.ReadByte() - 128) : br.ReadInt16();

                        if (stereo) // if stereo, then combine to mono
                            mAudioData[destPos] += align8 ? 256 * (br.ReadByte() - 128) : br.ReadInt16();

                        destPos++;
                    }
                }
                finally {
                    br.Close();
                }
            }
        }
        /// <summary>
        /// Constructs a patch from a embedded PCM wav file.
        /// </summary>
        /// <param name="type">A type in the assembly containing the patch resource.</param>
        /// <param name="resourceName">The resource anem as when you would access it from the class.</param>
        public Patch(Type type, string resourceName)
            : this(type.Assembly.GetManifestResourceStream(type, resourceName)) {
        }
        #endregion

        /// <summary>
        /// Retrieves a PatchReader object, that can read the sample data.
        /// </summary>
        /// <returns></returns>
        public PatchReader GetReader() {
            // Each reader gets its own read position over the same shared sample array.
            return new PatchReader(mAudioData);
        }

        #region Data
        private readonly int[] mAudioData;
        #endregion
    }
}
