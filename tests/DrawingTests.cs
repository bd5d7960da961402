/*
 * Checks the drawing helpers on in-memory bitmaps and on one shown panel. It covers colour names
 * and hex strings through the library's ColorTranslator, colours saved and reloaded by
 * DradelorSettings, brightness shifts, gradient fills, control snapshots, and a Fixed3D border
 * drawn around saved edge colours. Colours read back from bitmaps or files are compared by ToArgb,
 * or by AssertNear where a gradient's exact value may vary.
 */
using System;
using System.Drawing;
using System.IO;
using solneVo.Drawing;
using Xunit;
using ColorTranslator = solneVo.Drawing.ColorTranslator;

namespace Tests
{
    public class DrawingTests
    {
        /// <summary>
        /// Each of R, G and B must lie within tolerance of the expected value, and alpha is not
        /// compared. For example, an expected (128, 0, 128) accepts (120, 10, 140) at tolerance 16.
        /// </summary>
        static void AssertNear(Color expected, Color actual, int tolerance = 8)
        {
            Assert.True(Math.Abs(expected.R - actual.R) <= tolerance && Math.Abs(expected.G - actual.G) <= tolerance
                && Math.Abs(expected.B - actual.B) <= tolerance, $"expected {expected}, got {actual}");
        }

        [Fact]
        public void ColorNamesRoundTrip()
        {
            // Asserting one known name first keeps the loop below from passing on an empty list.
            Assert.Contains("Red", ColorTranslator.Names);
            foreach (string name in ColorTranslator.Names)
            {
                Color c = ColorTranslator.ColorFromString(name);
                Assert.Equal(name, ColorTranslator.ColorToString(c));
                Assert.Equal(c, ColorTranslator.ColorFromString(ColorTranslator.ColorToString(c)));
            }
            // wColorBox matches names ignoring case and spaces.
            Assert.Equal(Color.AliceBlue, ColorTranslator.ColorFromString(" aliceblue "));
            Assert.Throws<ArgumentException>(() => ColorTranslator.ColorFromString("NoSuchColour"));
        }

        [Fact]
        public void SettingsStoreNamedSystemAndUnnamedColours()
        {
            string file = Path.Combine(Path.GetTempPath(), "drawingtests_" + Guid.NewGuid().ToString("N") + ".dat");
            try
            {
                var settings = new DRADELOR.DradelorSettings(file);
                // An unnamed ARGB colour, a named colour and an untouched system default cover the
                // three ways a colour is stored.
                settings.Background = Color.FromArgb(255, 0x12, 0x34, 0x56);
                settings.Foreground = Color.Tomato;
                Assert.Equal(SystemColors.MenuText, settings.MenuColor);
                settings.Save();

                var loaded = new DRADELOR.DradelorSettings(file);
                // The unnamed colour is compared by ToArgb, while Tomato and MenuText are compared
                // directly, so their names must survive the reload.
                Assert.Equal(Color.FromArgb(255, 0x12, 0x34, 0x56).ToArgb(), loaded.Background.ToArgb());
                Assert.Equal(Color.Tomato, loaded.Foreground);
                Assert.Equal(SystemColors.MenuText, loaded.MenuColor);
            }
            finally
            {
                File.Delete(file);
            }
            // An opaque unnamed colour is written as # followed by two hex digits each for red,
            // green and blue: 0x12, 0x34, 0x56 gives #123456.
            Assert.Equal("#123456", ColorTranslator.ColorToString(Color.FromArgb(0x12, 0x34, 0x56)));
            // A colour with alpha 0x80 keeps its alpha through ColorToString and then
            // ColorFromString.
            Assert.Equal(Color.FromArgb(0x80, 1, 2, 3).ToArgb(), ColorTranslator.ColorFromString(ColorTranslator.ColorToString(Color.FromArgb(0x80, 1, 2, 3))).ToArgb());
        }

        [Fact]
        public void BrightColorClamps()
        {
            // Each channel is shifted by the amount and held within 0 to 255: (250, 10, 128) plus
            // 20 gives (255, 30, 148), and minus 40 gives (210, 0, 88).
            Assert.Equal(Color.FromArgb(255, 30, 148).ToArgb(), ColorTranslator.BrightColor(Color.FromArgb(250, 10, 128), 20).ToArgb());
            Assert.Equal(Color.FromArgb(210, 0, 88).ToArgb(), ColorTranslator.BrightColor(Color.FromArgb(250, 10, 128), -40).ToArgb());
        }

        [Fact]
        public void GradientEndsShowBothColours()
        {
            using (var bmp = new Bitmap(40, 50))
            using (var g = Graphics.FromImage(bmp))
            {
                // Filled top to bottom, row 0 is red, row 49 is blue, and row 25, about halfway
                // down, mixes to near (128, 0, 128).
                g.FillRectangle(new Rectangle(0, 0, 40, 50), FillTypeEnum.Gradient, FillDirection.TopToBottom, Color.Red, Color.Blue, false);
                AssertNear(Color.Red, bmp.GetPixel(20, 0));
                AssertNear(Color.Blue, bmp.GetPixel(20, 49));
                AssertNear(Color.FromArgb(128, 0, 128), bmp.GetPixel(20, 25), 16);

                GraphicsEx.GradientFill(g, 0, 0, 40, 50, Color.Lime, Color.Black, FillDirection.LeftToRight);
                AssertNear(Color.Lime, bmp.GetPixel(0, 10));
                AssertNear(Color.Black, bmp.GetPixel(39, 10));
            }
        }

        [Fact]
        public void SnapshotOfAControlAwayFromTheOriginShowsThatControl()
        {
            // The panel sits at (60, 50) inside its form, so the snapshot has to follow the
            // panel's position rather than the form's origin; (35, 25) lies inside the 40 by 30
            // panel.
            var panel = new System.Windows.Forms.Panel { Bounds = new Rectangle(60, 50, 40, 30), BackColor = Color.Lime };
            using (var form = Ui.Show(panel))
            {
                form.TopMost = true;
                Color seen = Color.Empty;
                for (int i = 0; i < 50 && seen.ToArgb() != Color.Lime.ToArgb(); i++)
                {
                    Ui.Pump(40);
                    using (Bitmap shot = GDI.Snapshot(panel))
                        seen = shot.GetPixel(35, 25);
                }
                Assert.Equal(Color.Lime.ToArgb(), seen.ToArgb());
            }
        }

        [Fact]
        public void Fixed3DBorderWithEdgeColours()
        {
            Color border = Color.FromArgb(100, 100, 100);
            // Twelve edge colours, all green, so any corner pixel the frame leaves alone reads
            // green.
            Color[] edge = new Color[12];
            for (int i = 0; i < edge.Length; i++)
                edge[i] = Color.Green;
            using (var bmp = new Bitmap(20, 10))
            using (var g = Graphics.FromImage(bmp))
            {
                g.Clear(Color.White);
                GraphicsEx.DrawRectangle(g, edge, border, 0, 0, 20, 10, BorderMode.Fixed3D, true);
                // Rounded corners show the edge colours; the frame is drawn between them.
                Assert.Equal(Color.Green.ToArgb(), bmp.GetPixel(0, 0).ToArgb());
                Assert.Equal(Color.Green.ToArgb(), bmp.GetPixel(18, 9).ToArgb());
                Assert.Equal(border.ToArgb(), bmp.GetPixel(10, 0).ToArgb());
                Assert.Equal(border.ToArgb(), bmp.GetPixel(19, 5).ToArgb());
                Assert.Equal(border.ToArgb(), bmp.GetPixel(1, 1).ToArgb());
                // Raised inner frame: light top/left, dark bottom/right; the inside is untouched.
                Assert.Equal(ColorTranslator.BrightColor(border, 96).ToArgb(), bmp.GetPixel(5, 1).ToArgb());
                Assert.Equal(ColorTranslator.BrightColor(border, -48).ToArgb(), bmp.GetPixel(18, 5).ToArgb());
                Assert.Equal(Color.White.ToArgb(), bmp.GetPixel(10, 5).ToArgb());
            }
        }
    }
}
