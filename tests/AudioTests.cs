/*
 * Tests the audio path on in-memory and temporary WAV files. They check WaveStream's parsing and
 * reading, Patch's mixing of 8-bit stereo to mono, WaveOutPlayerImpl's buffer count and device
 * check, and WaveOutPlayer's output. The last test sets WAVEOUT_FILE to a temporary path, plays a
 * ramp, and reads that path back through WaveStream to check the rate, the length and the order of
 * the samples. All three tests share one collection, so they run one after another.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using DRADELOR;
using solneVo.Audio;
using Xunit;

namespace Tests
{
    /// <summary>
    /// WAVEOUT_FILE is one variable for the whole process: tests that play through the waveOut
    /// stand-in share this collection, so they do not run at the same time.
    /// </summary>
    [Collection(AudioTests.WaveOutCollection)]
    public class AudioTests
    {
        public const string WaveOutCollection = "WAVEOUT_FILE";

        [Fact]
        public void WaveStreamReads8BitStereoAndPatchMixesItToMono()
        {
            // left/right frames; a "LIST" chunk of odd size sits between "fmt " and "data"
            byte[] samples = { 128, 128, 255, 128, 0, 0, 200, 100 };
            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);
            // The RIFF size is written as 0, which WaveStream ignores.
            bw.Write("RIFF".ToCharArray()); bw.Write(0); bw.Write("WAVE".ToCharArray());
            bw.Write("fmt ".ToCharArray()); bw.Write(16);
            // PCM tag 1, 2 channels, 22050 Hz, 44100 bytes per second, block 2 and 8 bits. The
            // 16-byte chunk has no cbSize.
            bw.Write((short)1); bw.Write((short)2); bw.Write(22050); bw.Write(44100); bw.Write((short)2); bw.Write((short)8);
            // Size 3 plus one pad byte checks that the odd-size padding is skipped.
            bw.Write("LIST".ToCharArray()); bw.Write(3); bw.Write(new byte[] { 1, 2, 3, 0 });
            bw.Write("data".ToCharArray()); bw.Write(samples.Length); bw.Write(samples);
            byte[] wav = ms.ToArray();

            using (WaveStream ws = new WaveStream(new MemoryStream(wav)))
            {
                Assert.Equal(1, ws.Format.wFormatTag);
                Assert.Equal(2, ws.Format.nChannels);
                Assert.Equal(22050, ws.Format.nSamplesPerSec);
                Assert.Equal(8, ws.Format.wBitsPerSample);
                Assert.Equal(2, ws.Format.nBlockAlign);
                Assert.Equal(samples.Length, ws.Length);
                // The buffer is larger than the data, to check that Read clamps to 8 bytes.
                byte[] data = new byte[16];
                Assert.Equal(samples.Length, ws.Read(data, 0, data.Length));
                Array.Resize(ref data, samples.Length);
                Assert.Equal(samples, data);
            }

            int[] mixed = new int[4];
            new Patch(new MemoryStream(wav)).GetReader().Mix(mixed, 0, mixed.Length);
            // Each value is the sum of both channels, each minus 128, times 256. Example: frame
            // (200,100) gives (72 + -28) * 256, and frame (0,0) gives -256 * 256.
            Assert.Equal(new[] { 0, 127 * 256, -2 * 128 * 256, (72 - 28) * 256 }, mixed);
        }

        [Fact]
        public void WaveOutPlayerImplCountsEveryQueuedBufferAndRefusesADeviceThatDoesNotOpen()
        {
            WaveFormat format = new WaveFormat(44100, 16, 1);
            // one buffer of half a second, queued at once and playing for all of the wait
            WaveOutPlayerImpl player = new WaveOutPlayerImpl(0, format, 44100, 1, null);
            Stopwatch clock = Stopwatch.StartNew();
            // Polls every 5 ms for up to 300 ms. At 88200 bytes per second, the 44100-byte buffer
            // still plays for the whole wait.
            while (player.GetBufferedSize() == 0 && clock.ElapsedMilliseconds < 300)
                Thread.Sleep(5);
            Assert.Equal(44100, player.GetBufferedSize());
            player.Dispose();

            // Valid device ids run from 0 to DeviceCount minus 1, so opening DeviceCount fails and
            // the constructor throws.
            Assert.ThrowsAny<Exception>(() => new WaveOutPlayerImpl(WaveOutPlayerImpl.DeviceCount, format, 4096, 2, null));
        }

        [Fact]
        public void WaveOutPlayerPlaysTheCallbackAtTheFormatsRateIntoWaveOutFile()
        {
            // A fresh GUID in the name keeps separate runs from sharing a file.
            string file = Path.Combine(Path.GetTempPath(), "waveout-" + Guid.NewGuid() + ".wav");
            Environment.SetEnvironmentVariable("WAVEOUT_FILE", file);
            try
            {
                int produced = 0;
                WaveOutPlayer player = new WaveOutPlayer(44100, 16, 1);
                Stopwatch clock = Stopwatch.StartNew();
                // The ramp continues across buffers, so the nth sample produced is n mod 30000. A
                // 16-bit sample takes 2 bytes, hence Size / 2.
                player.Play(delegate(WaveOutBuffer buffer, bool loop)
                {
                    short[] ramp = new short[buffer.Size / 2];
                    for (int i = 0; i < ramp.Length; i++)
                        ramp[i] = (short)(produced++ % 30000);
                    Marshal.Copy(ramp, 0, buffer.Data, ramp.Length);
                });
                Thread.Sleep(500);
                player.Dispose();
                long elapsedMs = clock.ElapsedMilliseconds;

                using (WaveStream ws = new WaveStream(File.OpenRead(file)))
                {
                    Assert.Equal(44100, ws.Format.nSamplesPerSec);
                    Assert.Equal(16, ws.Format.wBitsPerSample);
                    Assert.Equal(1, ws.Format.nChannels);
                    // played no faster than real time, and only what the callback produced, in order
                    int played = (int)ws.Length / 2;
                    // The lower bound is 4410 samples, or 100 ms. Example: an elapsed time of 520
                    // ms allows up to 44100 * 540 / 1000 = 23814 samples.
                    Assert.InRange(played, 44100 / 10, 44100 * (elapsedMs + 20) / 1000);
                    Assert.True(played <= produced);
                    byte[] data = new byte[ws.Length];
                    ws.Read(data, 0, data.Length);
                    // Sample i must equal i mod 30000, which rules out gaps, repeats and
                    // reordering from the start.
                    for (int i = 0; i < played; i++)
                        Assert.Equal(i % 30000, BitConverter.ToInt16(data, 2 * i));
                }
            }
            finally
            {
                // Runs even when an assertion fails, so no other test sees the variable or the
                // file.
                Environment.SetEnvironmentVariable("WAVEOUT_FILE", null);
                File.Delete(file);
            }
        }
    }
}
