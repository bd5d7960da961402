/*
 * Drives the drum machine end to end in xunit tests. Each test builds a pattern with NewPattern,
 * which writes constant-level WAV sounds into a temporary folder for that test instance, and joins
 * it to a control and a WaveOutPlayer through NewMachine. It then plays or edits the pattern and
 * checks the result. The playback tests set WAVEOUT_FILE before starting, clear it in finally, and
 * compare every sample read back by ReadWav with the sum of the sounds due on that tick. Every
 * pattern made is listed so that Dispose can delete its file and the folder. Sharing the WaveOut
 * collection name means xunit never runs these tests in parallel with the others in that
 * collection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using DRADELOR;
using DRADELOR.Controls;
using DRADELOR.Rhythm;
using solneVo;
using solneVo.Audio;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The drum machine as MainForm joins it: a RythmMachineApp over a BeatControl, a WaveOutPlayer
    /// and a PatternItem. Patterns go to the program's Patterns folder under a name of their own and
    /// are deleted afterwards; the sounds are WAV files in a temporary folder.
    /// </summary>
    [Collection(AudioTests.WaveOutCollection)]
    public class MixerTests : IDisposable
    {
        /// <summary>
        /// xunit makes one instance for each test, so each test gets its own folder, which Dispose
        /// removes recursively.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "mixer-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// NewPattern fills this list, and Dispose uses only each pattern's FileName.
        /// </summary>
        readonly List<PatternItem> patterns = new List<PatternItem>();

        public MixerTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            // File.Delete does not throw on a missing file, so a pattern that was never written is
            // skipped without error.
            foreach (PatternItem p in patterns)
                File.Delete(p.FileName);
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// A pattern of 8 ticks at 2 ticks a beat; sounds 9, 7 and 0 are WAVs of 300 samples of
        /// their level.
        /// </summary>
        PatternItem NewPattern(int bpm, int[] levels)
        {
            // The Guid keeps the name from clashing with real patterns in the shared Patterns
            // folder.
            PatternItem p = new PatternItem("MixerTest " + Guid.NewGuid().ToString("N"), false, true);
            patterns.Add(p);
            p.BPM = bpm;
            p.TicksPerBeat = 2;
            p.TrackLength = 8;
            foreach (int i in new[] { 9, 7, 0 })
            {
                // Each sound file is named by its track index, for example 9.wav.
                string file = Path.Combine(dir, i + ".wav");
                short[] samples = new short[300];
                for (int s = 0; s < samples.Length; s++)
                    samples[s] = (short)levels[i];
                File.WriteAllBytes(file, Wav(samples));
                p.Sounds[i].FileName = file;
            }
            return p;
        }

        RythmMachineApp NewMachine(BeatControl control, PatternItem pattern)
        {
            // 44100 Hz, 16-bit mono matches the header that Wav writes, so 300 BPM gives exactly
            // 4410 samples a tick, and the settings file stays inside the temporary folder.
            return new RythmMachineApp(control, new WaveOutPlayer(44100, 16, 1), pattern, new DradelorSettings(Path.Combine(dir, "Dradelor.Settings")));
        }

        static byte[] Wav(short[] samples)
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);
            // The RIFF size counts the 36 header bytes after this field plus the data, so 300
            // samples give 36 + 600 = 636.
            bw.Write("RIFF".ToCharArray()); bw.Write(36 + samples.Length * 2); bw.Write("WAVEfmt ".ToCharArray());
            // The fmt chunk holds a length of 16, PCM format 1, one channel, 44100 Hz, a byte rate
            // of 88200 = 44100 * 2, a block align of 2 and 16 bits.
            bw.Write(16); bw.Write((short)1); bw.Write((short)1); bw.Write(44100); bw.Write(88200); bw.Write((short)2); bw.Write((short)16);
            bw.Write("data".ToCharArray()); bw.Write(samples.Length * 2);
            foreach (short s in samples)
                bw.Write(s);
            return ms.ToArray();
        }

        internal static short[] ReadWav(string file)
        {
            byte[] bytes = File.ReadAllBytes(file);
            // This assumes the plain 44-byte header, so a file with extra chunks fails here
            // instead of being misread.
            Assert.Equal("data", System.Text.Encoding.ASCII.GetString(bytes, 36, 4));
            // The data length at offset 40 is in bytes and is halved for 16-bit samples.
            short[] samples = new short[BitConverter.ToInt32(bytes, 40) / 2];
            Buffer.BlockCopy(bytes, 44, samples, 0, samples.Length * 2);
            return samples;
        }

        [Fact]
        public void PlayedWavHasEachHitAtItsTickAndMutedTracksAreSilent()
        {
            string played = Path.Combine(dir, "played.wav");
            // The variable is set before the machine is built and cleared in finally, so later
            // tests do not capture to this file.
            Environment.SetEnvironmentVariable("WAVEOUT_FILE", played);
            int[] levels = new int[10];
            levels[9] = 10000; levels[7] = 5000; levels[0] = 20000;
            // 300 BPM at 2 ticks a beat: 44100 * 60 / 600 = 4410 samples a tick
            PatternItem pattern = NewPattern(300, levels);
            pattern.Beats[9] = "10001000";
            pattern.Beats[7] = "00100011";
            pattern.Beats[0] = "11111111";
            // Track 0 hits on all 8 ticks, so muting it is checked on every tick.
            pattern.Sounds[0].Mute = true;

            using (BeatControl control = new BeatControl())
            {
                RythmMachineApp machine = NewMachine(control, pattern);
                try
                {
                    machine.Start();
                    Thread.Sleep(1000);
                    machine.Stop();
                }
                finally
                {
                    machine.Dispose();
                    Environment.SetEnvironmentVariable("WAVEOUT_FILE", null);
                }
            }

            short[] wav = ReadWav(played);
            // a second has played: more than one pass of the 8 ticks
            Assert.True(wav.Length >= 9 * 4410);
            int hits = 0;
            for (int i = 0; i < wav.Length; i++)
            {
                // For example, sample 13300 gives 13300 / 4410 = 3, so tick 3, and its offset 70
                // is under 300, so it falls inside a hit. Past offset 300 every sample must be 0.
                int tick = i / 4410 % 8, expected = 0;
                if (i % 4410 < 300)
                {
                    foreach (int t in new[] { 9, 7, 0 })
                        if (pattern.Beats[t][tick] == '1' && !pattern.Sounds[t].Mute)
                            expected += levels[t];
                    // the pattern's volume, 60 %
                    expected = expected * 60 / 100;
                }
                if (wav[i] != expected)
                    Assert.Fail("sample " + i + " (tick " + i / 4410 + ") is " + wav[i] + ", expected " + expected);
                // Only the first sample of each sounding tick is counted.
                if (i % 4410 == 0 && expected != 0)
                    hits++;
            }
            // ticks 0, 2, 4, 6, 7 and again 0 (the snare alone on 6 and 7, both on 0 and 4)
            Assert.True(hits >= 6);
        }

        [Fact]
        public void BpmChangedWhilePlayingSetsTheSpacingOfTheNextHits()
        {
            string played = Path.Combine(dir, "played.wav");
            Environment.SetEnvironmentVariable("WAVEOUT_FILE", played);
            int[] levels = new int[10];
            levels[9] = 10000;
            PatternItem pattern = NewPattern(300, levels);
            pattern.Beats[9] = "11111111";

            using (BeatControl control = new BeatControl())
            {
                RythmMachineApp machine = NewMachine(control, pattern);
                try
                {
                    machine.Start();
                    Thread.Sleep(500);
                    // BPM is changed on the mixer while it plays, and no gap of any other size may
                    // appear at the switch.
                    machine.Mixer.BPM = 600;
                    Thread.Sleep(500);
                    machine.Stop();
                }
                finally
                {
                    machine.Dispose();
                    Environment.SetEnvironmentVariable("WAVEOUT_FILE", null);
                }
            }

            // a hit on every tick: 4410 samples apart at 300 BPM, then 2205 at 600 BPM
            short[] wav = ReadWav(played);
            List<int> gaps = new List<int>();
            // last starts at 0, so a hit at sample 0 is not counted as an onset, because i starts
            // at 1, but it still anchors the first gap of 4410.
            for (int i = 1, last = 0; i < wav.Length; i++)
                if (wav[i] != 0 && wav[i - 1] == 0)
                {
                    gaps.Add(i - last);
                    last = i;
                }
            // The last 4410 gap marks the switch. InRange demands at least 4 slow gaps and at
            // least 3 fast ones after it.
            int slow = gaps.FindLastIndex(g => g == 4410);
            Assert.InRange(slow, 3, gaps.Count - 4);
            Assert.All(gaps.GetRange(0, slow + 1), g => Assert.Equal(4410, g));
            Assert.All(gaps.GetRange(slow + 1, gaps.Count - slow - 1), g => Assert.Equal(2205, g));
        }

        [Fact]
        public void OnTickComesOnceABeatAndTickCountWrapsAtTheBar()
        {
            // The variable is cleared so this run is not captured to a file.
            Environment.SetEnvironmentVariable("WAVEOUT_FILE", null);
            // 600 BPM: a beat is 100 ms; 8 ticks at 2 a beat are a bar of 4 beats
            PatternItem pattern = NewPattern(600, new int[10]);
            List<long> times = new List<long>();
            System.Diagnostics.Stopwatch clock = new System.Diagnostics.Stopwatch();

            using (BeatControl control = new BeatControl())
            {
                RythmMachineApp machine = NewMachine(control, pattern);
                // The handler can run on another thread, so the list is locked while it is filled.
                machine.Mixer.OnTick += delegate { lock (times) times.Add(clock.ElapsedMilliseconds); };
                try
                {
                    clock.Start();
                    machine.Start();
                    Thread.Sleep(1050);
                    machine.Stop();
                    // the handlers hold the LED for VibrateLength (50 ms) before counting
                    Thread.Sleep(300);

                    // beats start at 100, 200, ... 1000 ms: the first beat starts with Start and
                    // raises nothing (the handlers record after holding the LED for 50 ms)
                    Assert.InRange(times.Count, 9, 11);
                    // The first beat at 100 ms plus the 50 ms hold gives about 150 ms, and the
                    // range allows for scheduling delay.
                    Assert.InRange(times[0], 130, 250);
                    // The spacing must average 90 to 110 ms a beat, so 10 events must span 810 to
                    // 990 ms.
                    Assert.InRange(times[times.Count - 1] - times[0], 90 * (times.Count - 1), 110 * (times.Count - 1));
                    // A bar is 4 beats, so TickCount wraps modulo 4, and 10 events leave 2.
                    Assert.Equal(times.Count % 4, machine.TickCount);
                    // At 2 ticks a beat, CurrentTick is twice the event count, or one more if a
                    // tick has started since.
                    Assert.InRange(machine.Mixer.CurrentTick, 2 * times.Count, 2 * times.Count + 1);
                }
                finally
                {
                    machine.Dispose();
                }
            }
        }

        class Grid : BeatControl
        {
            /// <summary>
            /// This exposes the protected handlers, so the test can send keys and taps without real
            /// input.
            /// </summary>
            public void Key(Keys key) { OnKeyDown(new KeyEventArgs(key)); }
            public void Tap(int x, int y)
            {
                // The position arrives first with MouseDown and then the click follows, as in a
                // real tap.
                OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
                OnClick(EventArgs.Empty);
            }
        }

        [Fact]
        public void CellToggledInEditModeReachesTheTrackAndTheSavedPattern()
        {
            PatternItem pattern = NewPattern(120, new int[10]);
            using (wForm form = new wForm())
            {
                Grid grid = new Grid();
                grid.Dock = DockStyle.Fill;
                // 160 x 100 across 8 ticks and 10 tracks gives cells of 20 x 10, which the tap
                // coordinates rely on.
                form.ClientSize = new System.Drawing.Size(160, 100);
                form.Controls.Add(grid);
                RythmMachineApp machine = NewMachine(grid, pattern);
                try
                {
                    form.Show();
                    // Pending messages are handled so the control is shown and sized before keys
                    // are sent.
                    Application.DoEvents();
                    grid.Editable = true;
                    grid.Focus();

                    // from track 0 tick 0: two right, one down, Enter toggles track 1 tick 2
                    grid.Key(Keys.Right);
                    grid.Key(Keys.Right);
                    grid.Key(Keys.Down);
                    grid.Key(Keys.Return);
                    Assert.True(machine.Mixer.Tracks[1][2]);
                    Assert.Equal("00100000", machine.Mixer.Tracks[1].Pattern);

                    // a tap on the cell of track 3, tick 5 (cells are 20 x 10) sets it; Left
                    // wraps from tick 0 to the last one
                    grid.Tap(5 * 20 + 10, 3 * 10 + 5);
                    Assert.True(machine.Mixer.Tracks[3][5]);
                    // From tick 5, six Left presses go to 4, 3, 2, 1, 0 and then wrap to 7, so
                    // Enter sets tick 7 and gives 00000101.
                    for (int i = 0; i < 6; i++)
                        grid.Key(Keys.Left);
                    grid.Key(Keys.Return);
                    Assert.Equal("00000101", machine.Mixer.Tracks[3].Pattern);

                    // a handler may refuse the toggle
                    grid.CellSelect += (s, e) => e.Cancel = true;
                    grid.Key(Keys.Return);
                    Assert.Equal("00000101", machine.Mixer.Tracks[3].Pattern);

                    // out of edit mode the keys do nothing to the cells
                    grid.Editable = false;
                    // The tap lands on track 0, tick 0.
                    grid.Tap(10, 5);
                    Assert.False(machine.Mixer.Tracks[0][0]);

                    // The pattern is written so that a fresh item with the same name can be
                    // checked against it after the machine is disposed.
                    machine.Write();
                }
                finally
                {
                    machine.Dispose();
                }
            }

            // Reading the pattern back by name shows that the toggles reached what Write saved,
            // not only the tracks in memory.
            PatternItem saved = new PatternItem(pattern.Name, false, false);
            Assert.Equal("00100000", saved.Beats[1]);
            Assert.Equal("00000101", saved.Beats[3]);
        }
    }
}
