/*
 * Runs the library's file helpers in a temporary folder that is made in the constructor and
 * deleted with all its contents in Dispose. xUnit builds a new instance for each test, so each
 * test gets its own folder. TextFile and SharedFile supply the Read and Write that SafeFile and
 * SafeFileEx call, and TextFile can be told to fail a given number of reads. The other tests check
 * wLogger's level filter and line format, wWritter's appended records, bitmap fitting, cutting and
 * snapshots, bouncing steps inside an area, edge colours saved and restored, and wTimer's tick
 * rate.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using DRADELOR;
using solneVo;
using solneVo.Drawing;
using Xunit;

namespace Tests
{
    /// <summary>
    /// wLogger, wWritter, SafeFile and SafeFileEx in a temporary folder; GDI, BitmapEx and wTimer.
    /// </summary>
    public class FilesHelpersTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "files-" + Guid.NewGuid().ToString("N"));

        public FilesHelpersTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        class TextFile : SafeFile
        {
            public string Text = "";
            public int Fails;
            public TextFile(string fileName) : base(fileName) { }
            protected override void Read()
            {
                // The count is checked and then lowered, so Fails = 2 makes the first two reads
                // throw and the third succeed.
                if (Fails-- > 0)
                    throw new IOException("cannot read");
                Text = File.ReadAllText(FileName);
            }
            protected override void Write() { File.WriteAllText(FileName, Text); }
        }

        /// <summary>
        /// Internal so that CoreTests can use it for its two-instance test.
        /// </summary>
        internal class SharedFile : SafeFileEx
        {
            public string Text = "";
            public SharedFile(string fileName) : base(fileName) { }
            protected override void Read() { Text = File.ReadAllText(FileName); }
            protected override void Write() { File.WriteAllText(FileName, Text); }
        }

        [Fact]
        public void LoggerWritesLinesFromMaxLevelWithTheDatePrefix()
        {
            var log = new wLogger { FileName = Path.Combine(dir, "app_LOG.txt") };
            // With the default MaxLevel the Warning line is not written but the Error line is;
            // setting MaxLevel to Info afterwards lets the Info line through.
            log.ToLog("Start", "starting", LogLevel.Warning);
            log.ToLog("Play", "no such file", LogLevel.Error);
            log.LogDateTime = false;
            log.MaxLevel = LogLevel.Info;
            log.ToLog("Play", "playing", LogLevel.Info);
            log.Load();
            // LogText is split on line feeds and each line's trailing carriage return is dropped,
            // so the check holds for either line ending.
            string[] lines = log.LogText.TrimEnd().Split('\n');
            Assert.Equal(2, lines.Length);
            // With LogDateTime on, a line is a dd:dd:dd dd-dd stamp, then " => ", the message and
            // the source in brackets; with it off, only message(source) is written.
            Assert.Matches(new Regex(@"^\d\d:\d\d:\d\d \d\d-\d\d => no such file\(Play\)$"), lines[0].TrimEnd('\r'));
            Assert.Equal("playing(Play)", lines[1].TrimEnd('\r'));
        }

        [Fact]
        public void WritterAppendsRecordsThatLoadReadsBack()
        {
            var w = new wWritter(Path.Combine(dir, "data.bin"));
            w.AddData(new byte[] { 1, 2, 3 });
            w.AddData(new byte[] { 4 });
            w.Load();
            // Load gives the records' bytes joined in the order they were added: { 1, 2, 3 } then
            // { 4 } gives { 1, 2, 3, 4 }.
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, w.Data);
        }

        [Fact]
        public void SafeFileSavesLoadsAndClears()
        {
            string file = Path.Combine(dir, "settings.txt");
            var a = new TextFile(file) { Text = "one" };
            var b = new TextFile(file);
            int reloads = 0;
            b.Reload += (s, e) => reloads++;
            a.Save();
            b.Load();
            Assert.Equal("one", b.Text);
            Assert.Equal(1, reloads);
            // With AllowSave off, Save leaves the file as it was, so it still holds "one".
            a.AllowSave = false;
            a.Text = "two";
            a.Save();
            Assert.Equal("one", File.ReadAllText(file));
            a.Clear();
            // Clear empties the file to zero bytes; FileInfo.Length would throw if the file had
            // been deleted instead.
            Assert.Equal(0, new FileInfo(file).Length);
        }

        [Fact]
        public void SafeFileLoadRetriesAFailedReadThenGivesUp()
        {
            string file = Path.Combine(dir, "settings.txt");
            File.WriteAllText(file, "kept");
            var f = new TextFile(file);
            // Each success gives the next failures their full number of attempts again.
            for (int i = 0; i < 3; i++)
            {
                f.Fails = 2;
                f.Load();
            }
            Assert.Equal("kept", f.Text);
            f.Fails = 100;
            // With 100 failures Load runs out of retries and throws a plain Exception whose
            // message starts with "SafeFile.Load : " followed by the read's own message.
            var e = Assert.Throws<Exception>(() => f.Load());
            Assert.StartsWith("SafeFile.Load : cannot read", e.Message);
        }

        [Fact]
        public void WaitForAccessWaitsUntilTheFileIsFree()
        {
            string file = Path.Combine(dir, "busy.txt");
            // Static, and set by SafeFile's constructor: a caller of the static method sets them.
            SafeFile.secTimeOut = 5;
            SafeFile.msSleepInterval = 50;
            // Read access on a missing file throws with "File not exist" in the message, while
            // Write access leaves the file created.
            var e = Assert.Throws<Exception>(() => SafeFile.WaitForAccess(file, FileAccess.Read));
            Assert.Contains("File not exist", e.Message);
            SafeFile.WaitForAccess(file, FileAccess.Write);
            Assert.True(File.Exists(file));
            // FileShare.None keeps any other opening out until the thread closes the file 300 ms
            // later. WaitForAccess, with the 50 ms sleep interval set above, returns once it can
            // open the file, well inside the 5 s limit.
            var busy = File.Open(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
            new Thread(() => { Thread.Sleep(300); busy.Close(); }).Start();
            var watch = System.Diagnostics.Stopwatch.StartNew();
            SafeFile.WaitForAccess(file, FileAccess.ReadWrite);
            Assert.InRange(watch.ElapsedMilliseconds, 250, 5000);
        }

        [Fact]
        public void SafeFileExWithOnlyReloadFlagOnlyRaisesTheFlag()
        {
            string file = Path.Combine(dir, "shared.txt");
            File.WriteAllText(file, "first");
            // OnlyReloadFlag makes the reader only set NeedReload when the other instance saves,
            // leaving Text as "first".
            var reader = new SharedFile(file) { OnlyReloadFlag = true };
            var writer = new SharedFile(file) { Text = "second" };
            try
            {
                reader.Load();
                Assert.False(reader.NeedReload);
                // Saves are repeated 100 ms apart, up to 20 times, until the reader notices one.
                for (int i = 0; i < 20 && !reader.NeedReload; i++)
                {
                    writer.Save();
                    Thread.Sleep(100);
                }
                Assert.True(reader.NeedReload);
                Assert.Equal("first", reader.Text);
            }
            finally
            {
                reader.Dispose();
                Thread.Sleep(200);
                writer.Dispose();
            }
        }

        [Fact]
        public void TransformBitmapFitsAnImageOnTheBackground()
        {
            using (var src = new Bitmap(20, 10))
            {
                using (Graphics g = Graphics.FromImage(src))
                    g.Clear(Color.Red);
                // With these flags the 20 by 10 image lies inside the 40 by 40 result with blue
                // around it: the centre is red and (2, 2) is background.
                using (Bitmap fit = GDI.TransformBitmap(src, 40, 40, Color.Blue, true, false))
                {
                    Assert.Equal(new Size(40, 40), fit.Size);
                    Assert.Equal(Color.Red.ToArgb(), fit.GetPixel(20, 20).ToArgb());
                    Assert.Equal(Color.Blue.ToArgb(), fit.GetPixel(2, 2).ToArgb());
                }
                // With the flags swapped the image fills the whole result, so even (2, 2) is red.
                using (Bitmap stretched = GDI.TransformBitmap(src, 40, 40, Color.Blue, false, true))
                    Assert.Equal(Color.Red.ToArgb(), stretched.GetPixel(2, 2).ToArgb());
                string file = Path.Combine(dir, "src.png");
                src.Save(file);
                using (Bitmap loaded = GDI.TransformBitmap(file, 10, 10, Color.Blue, false, true))
                    Assert.Equal(Color.Red.ToArgb(), loaded.GetPixel(5, 5).ToArgb());
                // A missing file gives null rather than an exception.
                Assert.Null(GDI.TransformBitmap(Path.Combine(dir, "missing.png"), 10, 10, Color.Blue, false, true));
            }
        }

        [Fact]
        public void SnapshotOfAFormShowsItsPixels()
        {
            using (var form = new Form
            {
                FormBorderStyle = FormBorderStyle.None,
                StartPosition = FormStartPosition.Manual,
                Location = Point.Empty,
                Size = new Size(120, 90),
                BackColor = Color.Lime,
                TopMost = true
            })
            {
                form.Show();
                Color seen = Color.Empty;
                for (int i = 0; i < 50 && seen.ToArgb() != Color.Lime.ToArgb(); i++)
                {
                    Application.DoEvents();
                    Thread.Sleep(40);
                    using (Bitmap shot = GDI.Snapshot(form))
                    {
                        // The snapshot has the form's 120 by 90 size, and (60, 45) is its centre.
                        Assert.Equal(form.Size, shot.Size);
                        seen = shot.GetPixel(60, 45);
                        using (Bitmap copy = GDI.Snapshot(shot))
                            Assert.Equal(seen, copy.GetPixel(60, 45));
                    }
                }
                Assert.Equal(Color.Lime.ToArgb(), seen.ToArgb());
            }
        }

        [Fact]
        public void GetBitmapRectCutsAPartOrFillsTheBackColor()
        {
            using (var src = new Bitmap(50, 50))
            {
                src.SetPixel(30, 20, Color.Red);
                using (Bitmap part = GDI.GetBitmapRect(src, new Rectangle(30, 20, 10, 10), Color.Blue))
                {
                    Assert.Equal(new Size(10, 10), part.Size);
                    // The cut starts at (30, 20), so the source's red pixel there becomes the
                    // part's (0, 0).
                    Assert.Equal(Color.Red.ToArgb(), part.GetPixel(0, 0).ToArgb());
                }
            }
            // With no source bitmap the result is filled with the back colour, as its pixel (4, 4)
            // shows.
            using (Bitmap none = GDI.GetBitmapRect(null, new Rectangle(0, 0, 5, 5), Color.Blue))
                Assert.Equal(Color.Blue.ToArgb(), none.GetPixel(4, 4).ToArgb());
        }

        [Fact]
        public void GetPointByStepMovesAndBouncesOffTheEdges()
        {
            var size = new Size(200, 200);
            Direction d = Direction.DownRight;
            // In a 200 by 200 area, a 100 by 100 rectangle at (50, 50) stepping DownRight by 10
            // moves to (60, 60) and keeps its direction.
            Assert.Equal(new Point(60, 60), GDI.GetPointByStep(size, new Rectangle(50, 50, 100, 100), ref d, 10));
            Assert.Equal(Direction.DownRight, d);
            d = Direction.Right;
            // At x 95 the rectangle's right edge is at 195, and a step of 10 would pass 200, so
            // the direction turns to Left and the point moves back to 85.
            Assert.Equal(new Point(85, 0), GDI.GetPointByStep(size, new Rectangle(95, 0, 100, 100), ref d, 10));
            Assert.Equal(Direction.Left, d);
            d = Direction.Up;
            // Already at the top, a step Up by 100 leaves the point at (95, 0) and the direction
            // unchanged.
            Assert.Equal(new Point(95, 0), GDI.GetPointByStep(size, new Rectangle(95, 0, 100, 100), ref d, 100));
            Assert.Equal(Direction.Up, d);
        }

        [Fact]
        public void EdgeColorsAreSavedAndPutBack()
        {
            using (var bmp = new Bitmap(10, 10))
            {
                using (Graphics g = Graphics.FromImage(bmp))
                    g.Clear(Color.White);
                bmp.SetPixel(2, 2, Color.Red);
                bmp.SetPixel(7, 6, Color.Green);
                // These are the edge colours of the 6 by 5 rectangle at (2, 2): entry 0 is its
                // top-left pixel (2, 2) and entry 9 its bottom-right pixel (7, 6).
                Color[] edges = bmp.GetEdgeColors(2, 2, 6, 5);
                Assert.Equal(Color.Red.ToArgb(), edges[0].ToArgb());
                Assert.Equal(Color.Green.ToArgb(), edges[9].ToArgb());
                using (Graphics g = Graphics.FromImage(bmp))
                    g.Clear(Color.Black);
                bmp.SetEdgeColors(2, 2, 6, 5, edges);
                Assert.Equal(Color.Red.ToArgb(), bmp.GetPixel(2, 2).ToArgb());
                Assert.Equal(Color.Green.ToArgb(), bmp.GetPixel(7, 6).ToArgb());
                // Only the edge pixels are written back, so (4, 4) inside the rectangle stays
                // black.
                Assert.Equal(Color.Black.ToArgb(), bmp.GetPixel(4, 4).ToArgb());
                // Pixels outside the bitmap read as Transparent and are skipped when written.
                Color[] outside = bmp.GetEdgeColors(8, 8, 4, 4);
                Assert.Equal(Color.Transparent, outside[9]);
                bmp.SetEdgeColors(8, 8, 4, 4, outside);
            }
        }

        [Fact]
        public void TimerTicksEachIntervalWhileEnabled()
        {
            var timer = new wTimer { Interval = 100 };
            int ticks = 0;
            // The count is raised with Interlocked because it is read here while ticks may still
            // arrive from the timer.
            timer.TickTimer += (s, e) => Interlocked.Increment(ref ticks);
            timer.Enabled = true;
            Thread.Sleep(450);
            timer.Enabled = false;
            int seen = ticks;
            // 450 ms at a 100 ms interval allows 3 to 5 ticks, and no tick may arrive in the 250
            // ms after Enabled is turned off.
            Assert.InRange(seen, 3, 5);
            Thread.Sleep(250);
            Assert.Equal(seen, ticks);
            timer.Interval = 50;
            timer.Enabled = true;
            Thread.Sleep(280);
            timer.Dispose();
            // At 50 ms for 280 ms about five ticks are expected, and the range 3 to 6 allows for
            // timing jitter.
            Assert.InRange(ticks - seen, 3, 6);
        }
    }
}
