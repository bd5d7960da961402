/*
 * Tests wMPlayerBase and its playlist subclass wMPlayer on short silent WAV files, written into a
 * unique temporary folder for each test. Every player created through New is recorded so Dispose
 * can stop it before the folder is deleted. Playback, state events and volume fades run
 * asynchronously, so WaitFor polls each condition for a bounded time. The tests check event order
 * and counts, pause and resume positions, interval playback, playlist stepping and wrapping, file
 * listing by filter, volume fades and release on Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using solneVo.Audio;
using WMPLib;
using Xunit;

namespace Tests
{
    /// <summary>
    /// wMPlayerBase/wMPlayer over the WMPLib stand-in, on silent 8 kHz 8-bit WAVs in a temporary folder.
    /// </summary>
    public class PlayerTests : IDisposable
    {
        /// <summary>
        /// Unique per test through a GUID, and deleted with all its files in Dispose.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "player-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Filled only through New. The player in the Dispose test is left out because that test
        /// releases the player itself.
        /// </summary>
        readonly List<wMPlayerBase> players = new List<wMPlayerBase>();

        public PlayerTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            foreach (var p in players)
                p.Stop();
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Writes a mono 8 kHz 8-bit PCM WAV of the given length. At 8000 bytes per second that is
        /// ms × 8 data bytes, e.g. 300 ms gives 2400 bytes. Any subfolder in the name is created
        /// first.
        /// </summary>
        string Wav(string name, int ms)
        {
            string file = Path.Combine(dir, name);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            using (var bw = new BinaryWriter(File.Create(file)))
            {
                // The RIFF size counts everything after it: 36 header bytes plus the data, e.g. 36
                // + 2400 = 2436.
                bw.Write("RIFF".ToCharArray()); bw.Write(36 + ms * 8); bw.Write("WAVEfmt ".ToCharArray());
                // The fmt chunk: size 16, format 1 (PCM), one channel, 8000 samples and 8000 bytes
                // per second, block align 1 and 8 bits per sample.
                bw.Write(16); bw.Write((short)1); bw.Write((short)1); bw.Write(8000); bw.Write(8000); bw.Write((short)1); bw.Write((short)8);
                // 128 is the midpoint of unsigned 8-bit samples, so the file is silence.
                bw.Write("data".ToCharArray()); bw.Write(ms * 8); bw.Write(Enumerable.Repeat((byte)128, ms * 8).ToArray());
            }
            return file;
        }

        T New<T>(T p) where T : wMPlayerBase
        {
            players.Add(p);
            return p;
        }

        /// <summary>
        /// Checks every 10 ms, e.g. 3000 / 10 = 300 tries. It then checks once more, so the result
        /// reflects the final state even when the loop ran out.
        /// </summary>
        static bool WaitFor(Func<bool> done, int ms = 3000)
        {
            for (int i = 0; i < ms / 10 && !done(); i++)
                Thread.Sleep(10);
            return done();
        }

        [Fact]
        public void PlayRunsToTheEndWithStateEventsAndPlayFinished()
        {
            var p = New(new wMPlayerBase());
            var opened = new List<WMPOpenState>();
            var states = new List<WMPPlayState>();
            int started = 0, finished = 0;
            p.OpenStateChange += (o, n) => { lock (opened) opened.Add(n); };
            p.PlayStateChange += (o, n) => { lock (states) states.Add(n); };
            p.PlayStarted += (s, e) => started++;
            p.PlayFinished += (s, e) => finished++;
            p.FileName = Wav("a.wav", 300);
            // 2400 bytes at 8000 bytes per second give 0.3 s, compared to three decimals.
            Assert.Equal(0.3, p.CurrentMedia.Duration, 3);
            p.Play();
            // Checked right after Play without waiting, so PlayStarted must be raised before Play
            // returns.
            Assert.Equal(1, started);
            Assert.True(WaitFor(() => finished == 1));
            Assert.Equal(new[] { WMPOpenState.wmposMediaOpen }, opened.ToArray());
            // The poller starts before play, so it may see the opened file Ready first.
            Assert.Equal(new[] { WMPPlayState.wmppsPlaying, WMPPlayState.wmppsStopped }, states.SkipWhile(s => s == WMPPlayState.wmppsReady).ToArray());
            // After running to the end, the position is back at zero.
            Assert.Equal(0, p.Position);
        }

        [Fact]
        public void PlayAgainWhilePlayingReportsEachChangeOnce()
        {
            var p = New(new wMPlayerBase());
            var changes = new List<string>();
            int finished = 0;
            // A handler that takes a while, as one that updates a form does.
            p.PlayStateChange += (o, n) => { lock (changes) changes.Add(o + ">" + n); if (n == WMPPlayState.wmppsStopped) Thread.Sleep(60); };
            p.PlayFinished += (s, e) => Interlocked.Increment(ref finished);
            p.FileName = Wav("a.wav", 300);
            p.Play();
            // The second Play comes while the first is still running.
            Thread.Sleep(20);
            p.Play();
            Assert.True(WaitFor(() => finished > 0));
            // This extra wait gives a late second PlayFinished time to be counted.
            Thread.Sleep(150);
            Assert.Equal(1, finished);
            // Counts only the entries that differ from the one before them. Equal counts mean no
            // change was reported twice in a row.
            Assert.Equal(changes.Count, changes.Where((c, i) => i == 0 || c != changes[i - 1]).Count());
        }

        [Fact]
        public void PauseKeepsThePositionAndResumeGoesOnFromIt()
        {
            var p = New(new wMPlayerBase());
            p.FileName = Wav("a.wav", 2000);
            p.Play();
            Thread.Sleep(100);
            p.Pause();
            double at = p.Position;
            // About 100 ms into a 2 s file, the position must lie between 0.05 and 1 s.
            Assert.InRange(at, 0.05, 1);
            Thread.Sleep(100);
            Assert.Equal(WMPPlayState.wmppsPaused, p.PlayState);
            // The position is still equal after another 100 ms, so pausing froze it.
            Assert.Equal(at, p.Position);
            // Seeks while paused. Resume must continue from 1.5 s, so 50 ms later the position
            // lies between 1.5 and 1.9.
            p.Position = 1.5;
            p.Resume();
            Thread.Sleep(50);
            Assert.Equal(WMPPlayState.wmppsPlaying, p.PlayState);
            Assert.InRange(p.Position, 1.5, 1.9);
        }

        [Fact]
        public void StopAndCloseEndPlayWithoutPlayFinished()
        {
            var p = New(new wMPlayerBase());
            int finished = 0;
            p.PlayFinished += (s, e) => finished++;
            p.FileName = Wav("a.wav", 300);
            p.Play();
            Thread.Sleep(100);
            p.Stop();
            Assert.Equal(WMPPlayState.wmppsStopped, p.PlayState);
            Assert.Equal(0, p.Position);
            p.Play();
            Thread.Sleep(100);
            p.Close();
            // Close leaves no file open. The 400 ms wait then covers the rest of the 300 ms file,
            // so any PlayFinished would have arrived.
            Assert.Equal(WMPOpenState.wmposUndefined, p.OpenState);
            Thread.Sleep(400);
            Assert.Equal(0, finished);
        }

        [Fact]
        public void PlayAnIntervalPausesAtItsEndWithTheVolumeBack()
        {
            // The volume set by the caller, or a new player's own 100.
            foreach (uint? volume in new uint?[] { 80, null })
            {
                var p = New(new wMPlayerBase());
                p.FileName = Wav(volume + "a.wav", 2000);
                if (volume != null) p.Volume = volume.Value;
                // Plays 0.2 s starting at 1.0 s. The range 1.15 to 1.6 allows for timing slack
                // around the 1.2 s end.
                p.Play(1.0, 0.2);
                Assert.True(WaitFor(() => p.PlayState == WMPPlayState.wmppsPaused && p.Position > 1));
                Assert.InRange(p.Position, 1.15, 1.6);
                // After the interval the volume equals the one before it: 80, or the new player's
                // 100.
                Assert.Equal(volume ?? 100, p.Volume);
            }
        }

        [Fact]
        public void PlayFromAPositionWithDurationZeroPlaysToTheEnd()
        {
            var p = New(new wMPlayerBase());
            int finished = 0;
            p.PlayFinished += (s, e) => finished++;
            p.FileName = Wav("a.wav", 2000);
            // A duration of 0 plays on to the end. From 1.7 s in a 2 s file, that end comes well
            // within the 1.5 s wait.
            p.Play(1.7, 0);
            Assert.True(WaitFor(() => finished == 1, 1500));
        }

        [Fact]
        public void PlaylistAdvancesAtEachEndAndWrapsWithRepeat()
        {
            var p = New(new wMPlayer());
            p.PlayList = new List<string> { Wav("0.wav", 200), Wav("1.wav", 200), Wav("2.wav", 200) };
            var played = new List<string>();
            p.PlayStarted += (s, e) => { lock (played) played.Add(Path.GetFileName(p.FileName)); };
            p.Play(0);
            // Four starts means the list ran 0, 1, 2 and wrapped back to 0 without Repeat being
            // set, so Repeat must be on for a new wMPlayer.
            Assert.True(WaitFor(() => played.Count >= 4));
            p.Stop();
            // Stopping and waiting ensures nothing is added while the list is compared; only the
            // first four entries are checked.
            Thread.Sleep(100);
            Assert.Equal(new[] { "0.wav", "1.wav", "2.wav", "0.wav" }, played.Take(4));
        }

        [Fact]
        public void NextAndPrevStepThroughTheListAndWrapOnlyWithRepeat()
        {
            var p = New(new wMPlayer());
            p.PlayList = new List<string> { Wav("0.wav", 2000), Wav("1.wav", 2000) };
            p.Play(0);
            // With Repeat on, Next from the last entry wraps to 0, and Prev from 0 wraps back to
            // 1.
            p.Next();
            Assert.Equal(p.PlayList[1], p.FileName);
            p.Next();
            Assert.Equal(p.PlayList[0], p.FileName);
            p.Prev();
            Assert.Equal(p.PlayList[1], p.FileName);
            Assert.Equal(WMPPlayState.wmppsPlaying, p.PlayState);
            // Without Repeat, Next past the last entry keeps the index at 1 and stops playback.
            p.Repeat = false;
            p.Next();
            Assert.Equal(1, p.SelectedIndex);
            Assert.Equal(WMPPlayState.wmppsStopped, p.PlayState);
        }

        [Fact]
        public void GeneratePlayListTakesTheFilterAndSubfolders()
        {
            // a and d are WAVs, b is an empty mp3 and c a text file; d sits in the sub folder.
            string a = Wav("a.wav", 10), b = Path.Combine(dir, "b.mp3"), c = Path.Combine(dir, "c.txt"), d = Wav(Path.Combine("sub", "d.wav"), 10);
            File.WriteAllText(b, "");
            File.WriteAllText(c, "");
            // The default Filter leaves out c.txt, and a second argument of true adds d.wav from
            // sub. When the third argument is true, the result is sorted before comparing, so only
            // the set of files is checked.
            Assert.Equal(new[] { a, b }, wMPlayer.GeneratePlayList(dir, false, false));
            Assert.Equal(new[] { a, b, d }, wMPlayer.GeneratePlayList(dir, true, false));
            Assert.Equal(new[] { a, b, d }, wMPlayer.GeneratePlayList(dir, true, true).OrderBy(f => f));
            string filter = wMPlayer.Filter;
            try
            {
                // An empty Filter lets every file through, c.txt included. Filter is static, so it
                // is restored in finally.
                wMPlayer.Filter = "";
                Assert.Equal(new[] { a, b, c }, wMPlayer.GeneratePlayList(dir, false, false).OrderBy(f => f));
            }
            finally { wMPlayer.Filter = filter; }
            // A missing folder gives an empty list rather than an exception.
            Assert.Empty(wMPlayer.GeneratePlayList(Path.Combine(dir, "missing"), true, false));
        }

        [Fact]
        public void VolumeChangeFadesSyncAndAsync()
        {
            var p = New(new wMPlayerBase());
            var watch = System.Diagnostics.Stopwatch.StartNew();
            // Steps of 2 stop at an odd target and take the whole duration.
            p.VolumeChange(0, 99, 300, true);
            Assert.Equal(99u, p.Volume);
            Assert.InRange(watch.ElapsedMilliseconds, 270, 1500);
            // The async call returns before reaching 20, and the fade finishes in the background
            // within 1.5 s.
            p.VolumeChange(100, 20, 240, false);
            Assert.InRange(p.Volume, 21u, 100u);
            Assert.True(WaitFor(() => p.Volume == 20, 1500));
            // Falling from 5 must land exactly on 0.
            p.VolumeChange(5, 0, 50, true);
            Assert.Equal(0u, p.Volume);
        }

        [Fact]
        public void VolumeChangeSyncShorterThanTheGapReturnsAtTheTarget()
        {
            var p = New(new wMPlayerBase());
            // Runs on a pool thread with a 2 s limit, so a hang fails the test instead of blocking
            // it. Even with only 40 ms, the fade must end at 100.
            Assert.True(Task.Run(() => p.VolumeChange(0, 100, 40, true)).Wait(2000));
            Assert.Equal(100u, p.Volume);
        }

        [Fact]
        public void DisposeReleasesThePlayerWithoutError()
        {
            // Not created through New, because this test calls Dispose itself.
            var p = new wMPlayerBase();
            int errors = 0;
            p.Error += (s, e) => errors++;
            p.FileName = Wav("a.wav", 300);
            p.Play();
            // Disposing while playing must raise no Error, leave LastException null and end in the
            // undefined state.
            p.Dispose();
            Assert.Equal(0, errors);
            Assert.Null(p.LastException);
            Assert.Equal(WMPPlayState.wmppsUndefined, p.PlayState);
        }
    }
}
