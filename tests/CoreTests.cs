/*
 * Checks the library's Windows CE calls on the running machine: the program's path and folder, the
 * DPI scale factors, a capture of the working area, named events between threads, and SafeFileEx
 * reloading when another instance saves the same file. Where a result depends on painting, another
 * thread or a file watch, the test polls in a bounded loop and then asserts the last state it saw.
 * Event and file names carry a fresh Guid so tests run side by side do not share them.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using solneVo;
using solneVo.Drawing;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The library's Windows CE calls, answered by the coredll stand-in (stubs/coredll).
    /// </summary>
    public class CoreTests
    {
        [Fact]
        public void StartupPathIsTheRunningProgramsFolder()
        {
            // Under Mono the process is mono; the program is the .exe it runs (here the test host).
            string exe = Path.GetFullPath(Environment.GetCommandLineArgs()[0]);
            // Confirms that the first argument is the program's own .exe rather than the runtime
            // host, before both library paths are compared with it.
            Assert.EndsWith(".exe", exe);
            Assert.Equal(exe, ApplicationEx.AppFileName);
            Assert.Equal(Path.GetDirectoryName(exe), ApplicationEx.StartupPath);
        }

        [Fact]
        public void DpiIsReadFromTheScreen()
        {
            float dpiX, dpiY;
            using (var control = new Control())
            using (Graphics g = control.CreateGraphics())
            {
                dpiX = g.DpiX;
                dpiY = g.DpiY;
            }
            // The factors are 96 divided by the screen's DPI, so 1 at 96 dpi and 0.5 at 192 dpi.
            // ItemHeight is checked against GetDpiY(32) rather than a fixed number, so the test
            // holds at any DPI.
            Assert.Equal(96f / dpiX, GDI.DpiKX);
            Assert.Equal(96f / dpiY, GDI.DpiKY);
            Assert.Equal(GDI.GetDpiY(32), GDI.ItemHeight);
        }

        [Fact]
        public void SnapshotFullShowsAWindowOnTheScreen()
        {
            Color colour = Color.Magenta;
            Rectangle area = Screen.PrimaryScreen.WorkingArea;
            // In the bottom right corner, away from the windows of tests running beside this one.
            using (var form = new Form
            {
                FormBorderStyle = FormBorderStyle.None,
                StartPosition = FormStartPosition.Manual,
                Location = new Point(area.Right - 200, area.Bottom - 160),
                Size = new Size(160, 120),
                BackColor = colour,
                TopMost = true
            })
            {
                form.Show();
                Color seen = Color.Empty;
                // Up to 50 tries 40 ms apart, about 2 s in all, ending as soon as the sampled
                // pixel shows the form.
                for (int i = 0; i < 50 && seen.ToArgb() != colour.ToArgb(); i++)
                {
                    Application.DoEvents();
                    Thread.Sleep(40);
                    using (Bitmap screen = GDI.SnapshotFull())
                    {
                        Assert.Equal(area.Size, screen.Size);
                        // The 160 by 120 form starts at Width-200, Height-160 of the working area,
                        // so this point is 80 px across and 60 px down it, its centre.
                        seen = screen.GetPixel(area.Width - 120, area.Height - 100);
                    }
                }
                // ToArgb is compared because a pixel read from a bitmap carries no colour name,
                // and Color equality would count the name.
                Assert.Equal(colour.ToArgb(), seen.ToArgb());
            }
        }

        [Fact]
        public void RaiseEventWakesWaitForEvent()
        {
            string name = "CoreTests_" + Guid.NewGuid().ToString("N");
            bool woken = false;
            var waiter = new Thread(() => woken = IPC.WaitForEvent(name, 5000));
            waiter.Start();
            // A named event lives while a handle is open; raise until the waiter holds one.
            for (int i = 0; i < 50 && !waiter.Join(100); i++)
                IPC.RaiseEvent(name);
            // The raise loop can stop after its 50 tries without the waiter finishing, so this
            // join gives it up to another 5 s before failing.
            Assert.True(waiter.Join(5000));
            Assert.True(woken);
        }

        [Fact]
        public void WaitForAnUnsignalledEventTimesOut()
        {
            Stopwatch watch = Stopwatch.StartNew();
            Assert.False(IPC.WaitForEvent("CoreTests_" + Guid.NewGuid().ToString("N"), 300));
            Assert.InRange(watch.ElapsedMilliseconds, 250, 3000);
        }

        [Fact]
        public void SafeFileExReloadsWhenAnotherInstanceSaves()
        {
            string file = Path.Combine(Path.GetTempPath(), "coretests_" + Guid.NewGuid().ToString("N") + ".txt");
            var reader = new FilesHelpersTests.SharedFile(file);
            var writer = new FilesHelpersTests.SharedFile(file);
            try
            {
                var reloaded = new ManualResetEvent(false);
                reader.Reload += (s, e) => reloaded.Set();
                writer.Text = "saved by the other instance";
                bool done = false;
                // Each save is followed by up to 500 ms of waiting for the reader's Reload,
                // repeated up to ten times, so a single save that goes unnoticed does not fail the
                // test.
                for (int i = 0; i < 10 && !done; i++)
                {
                    writer.Save();
                    done = reloaded.WaitOne(500);
                }
                Assert.True(done);
                Assert.Equal("saved by the other instance", reader.Text);
                // After a Load of its own the reader still reloads the other instance's next save.
                for (int i = 0; i < 50 && !reader.NeedReload; i++)
                    Thread.Sleep(20);
                reader.Load();
                reloaded.Reset();
                // The pause keeps the writer's next save apart from the reader's own Load.
                Thread.Sleep(200);
                writer.Text = "saved again";
                writer.Save();
                Assert.True(reloaded.WaitOne(2000));
                Assert.Equal("saved again", reader.Text);
            }
            finally
            {
                reader.Dispose();
                Thread.Sleep(200);
                writer.Dispose();
                File.Delete(file);
            }
        }
    }
}
