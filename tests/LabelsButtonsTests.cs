using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using solneVo;
using solneVo.Controls;
using solneVo.Drawing;
using Xunit;
using ColorTranslator = solneVo.Drawing.ColorTranslator;

namespace Tests
{
    /// <summary>
    /// Drives controls on a shown form with the window messages of a tap, a drag or a key, and
    /// answers modal dialogs from a timer.
    /// </summary>
    static class Ui
    {
        public static wForm Show(params Control[] controls)
        {
            var form = new wForm { StartPosition = FormStartPosition.Manual, Location = Point.Empty };
            form.Controls.AddRange(controls);
            form.Show();
            Pump(50);
            return form;
        }

        public static void Pump(int ms)
        {
            for (Stopwatch watch = Stopwatch.StartNew(); watch.ElapsedMilliseconds < ms; Thread.Sleep(5))
                Application.DoEvents();
        }

        public static void Msg(Control c, int msg, int wParam, int x = 0, int y = 0)
        {
            Message m = Message.Create(c.Handle, msg, (IntPtr)wParam, (IntPtr)((y << 16) | x));
            c.WindowTarget.OnMessage(ref m);
        }

        public static void Tap(Control c, int x, int y) { Msg(c, 0x201, 1, x, y); Msg(c, 0x202, 0, x, y); }

        public static void Drag(Control c, int x, int y, int toX, int toY) { Msg(c, 0x201, 1, x, y); Msg(c, 0x200, 1, toX, toY); Msg(c, 0x202, 0, toX, toY); }

        public static void Key(Control c, Keys key) { Msg(c, 0x100, (int)key); Msg(c, 0x101, (int)key); }

        public static void Char(Control c, char ch) { Msg(c, 0x102, ch); }

        /// <summary>
        /// Runs a step a tick on the next dialog of type T that shows; aborts it if it is still
        /// open 10 s after the last step.
        /// </summary>
        public static void Answer<T>(params Action<T>[] steps) where T : Form
        {
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            int i = 0, idle = 0;
            T f = null;
            timer.Tick += (s, e) =>
            {
                f = f ?? Application.OpenForms.OfType<T>().FirstOrDefault(x => x.Visible);
                if (f == null ? ++idle > 100 : f.IsDisposed || !f.Visible)
                    timer.Dispose();
                else if (f != null)
                {
                    if (i < steps.Length)
                        steps[i](f);
                    else if (i > steps.Length + 100)
                        f.DialogResult = DialogResult.Abort;
                    i++;
                }
            };
            timer.Start();
        }
    }

    public class LabelsButtonsTests
    {
        // Pixels of area within 40 of c on each channel.
        static int Count(Bitmap b, Color c, Rectangle area)
        {
            int n = 0;
            for (int x = area.Left; x < area.Right; x++)
                for (int y = area.Top; y < area.Bottom; y++)
                {
                    Color p = b.GetPixel(x, y);
                    if (Math.Abs(p.R - c.R) < 40 && Math.Abs(p.G - c.G) < 40 && Math.Abs(p.B - c.B) < 40)
                        n++;
                }
            return n;
        }

        static Bitmap Solid(Color c)
        {
            var b = new Bitmap(16, 16);
            using (Graphics g = Graphics.FromImage(b))
                g.Clear(c);
            return b;
        }

        class RotatingForm : wForm
        {
            public void Rotate() { OnOrientationChanged(null, new Microsoft.WindowsMobile.Status.ChangeEventArgs(90)); }
        }

        [Fact]
        public void LabelsDrawTheirTextOnTheirFace()
        {
            var label = new wLabel { Bounds = new Rectangle(0, 0, 150, 24), Text = "Label" };
            var grd = new wLabelGrd { Bounds = new Rectangle(0, 30, 150, 24), Text = "Label" };
            using (Ui.Show(label, grd))
            {
                // Text at the left in ForeColor on BackColor.
                Assert.InRange(Count(label.BufferImage, label.ForeColor, new Rectangle(2, 4, 60, 16)), 20, 600);
                Assert.Equal(0, Count(label.BufferImage, label.ForeColor, new Rectangle(80, 4, 60, 16)));
                // A gradient label: ControlFaceColor fading to BackColor at the edges, text in BackColor.
                Bitmap b = grd.BufferImage;
                Assert.Equal(60 * 4, Count(b, ColorTranslator.ControlFaceColor, new Rectangle(80, 10, 60, 4)));
                Assert.Equal(0, Count(b, ColorTranslator.ControlFaceColor, new Rectangle(80, 1, 60, 1)));
                Assert.InRange(Count(b, ColorTranslator.BackColor, new Rectangle(2, 8, 60, 8)), 20, 400);
            }
        }

        [Fact]
        public void MarqueeScrollsWrapsAndFollowsKeysAndDrags()
        {
            var m = new wLabelExt { Bounds = new Rectangle(0, 0, 100, 24), Text = "A marquee text much wider than its label" };
            using (Ui.Show(m))
            {
                m.StartScroll();
                Assert.Equal(100, m.LineXOffset);
                Ui.Pump(500);
                Assert.InRange(m.LineXOffset, 70, 99);
                // Held, Left moves it 13 px a step.
                Ui.Msg(m, 0x100, (int)Keys.Left);
                int x = m.LineXOffset;
                Ui.Pump(500);
                Assert.True(x - m.LineXOffset >= 26);
                Ui.Msg(m, 0x101, (int)Keys.Left);
                // Return stops it, Space starts it again from the right edge.
                Ui.Key(m, Keys.Return);
                Assert.False(m.Scrooling);
                Ui.Key(m, Keys.Space);
                Assert.True(m.Scrooling);
                m.StopScroll();
                // Once the text has left on the left, it comes back at the right edge.
                m.LineXOffset = -1000;
                Assert.Equal(100, m.LineXOffset);
                // The text is one line: 150 px into it, its letters still fill the label.
                m.LineXOffset = -150;
                Assert.InRange(Count(m.BufferImage, m.ForeColor, new Rectangle(0, 6, 100, 12)), 30, 600);
                // A drag of more than 13 px moves the text with the finger.
                Ui.Drag(m, 60, 10, 40, 10);
                Assert.Equal(-170, m.LineXOffset);
            }
        }

        [Fact]
        public void ButtonClicksOnATapAndOnReturnOrSpace()
        {
            var button = new wButton { Bounds = new Rectangle(0, 0, 80, 30), Text = "OK" };
            int clicks = 0;
            button.Click += (s, e) => clicks++;
            using (Ui.Show(button))
            {
                Ui.Tap(button, 10, 10);
                Ui.Key(button, Keys.Return);
                Ui.Key(button, Keys.Space);
                Assert.Equal(3, clicks);
                // No click from other keys, from a key-up whose key-down went elsewhere, or from a
                // tap that leaves the button before it lifts.
                Ui.Key(button, Keys.A);
                Ui.Msg(button, 0x101, (int)Keys.Return);
                Ui.Drag(button, 10, 10, 200, 10);
                Assert.Equal(3, clicks);
            }
        }

        [Fact]
        public void FaceStylesDrawGradientsAndImagesAndReverseWhenPressed()
        {
            using (Bitmap up = Solid(Color.Red), down = Solid(Color.Blue), back = Solid(Color.Yellow))
            {
                var button = new wButtonImgGrd { Bounds = new Rectangle(0, 0, 60, 40) };
                fsGrdImage face = button.FaceStyleInterface;
                face.wfsGradient.GradientType = FillTypeEnum.Gradient;
                face.wfsGradient.GradientColorTo = Color.Lime;
                face.wfsImage.Image = up;
                face.wfsImage.AlphaBitmap = down;
                face.wfsImage.ImageSizeMode = ImageSizeMode.CenterImage;
                using (wForm form = Ui.Show(button))
                {
                    // Gradient from the back colour down to GradientColorTo, the image over it.
                    Func<int, Color> at = y => button.BufferImage.GetPixel(8, y);
                    Assert.Equal(Color.Red.ToArgb(), button.BufferImage.GetPixel(30, 20).ToArgb());
                    Assert.True(at(5).R > 150 && at(34).R < 60);
                    // Pressed: the colours swap and AlphaBitmap replaces the image.
                    Ui.Msg(button, 0x201, 1, 10, 10);
                    Assert.Equal(Color.Blue.ToArgb(), button.BufferImage.GetPixel(30, 20).ToArgb());
                    Assert.True(at(5).R < 60 && at(34).R > 150);
                    Ui.Msg(button, 0x202, 0, 10, 10);
                    Assert.Equal(Color.Red.ToArgb(), button.BufferImage.GetPixel(30, 20).ToArgb());

                    // An image face on its own, behind a form; then its SrcRect part (the blue
                    // right half of a red/blue image) drawn at DstRect.
                    form.FaceStyleInterface = new fsImage { Image = back };
                    form.Refresh();
                    Assert.Equal(Color.Yellow.ToArgb(), form.BufferImage.GetPixel(5, 5).ToArgb());
                    using (Graphics g = Graphics.FromImage(up))
                        g.FillRectangle(Brushes.Blue, 8, 0, 8, 16);
                    form.FaceStyleInterface = new fsImage { Image = up, SrcRect = new Rectangle(8, 0, 8, 16), DstRect = new Rectangle(20, 30, 8, 16) };
                    form.Refresh();
                    Assert.Equal(Color.Blue.ToArgb(), form.BufferImage.GetPixel(21, 31).ToArgb());
                    Assert.NotEqual(Color.Red.ToArgb(), form.BufferImage.GetPixel(2, 2).ToArgb());
                }
            }
        }

        [Fact]
        public void StackPanelLaysOutItsControlsInTabOrder()
        {
            var panel = new wStackPanel { Orientation = OrientationEnum.Horizontal };
            Control[] c = Enumerable.Range(0, 3).Select(i => new wButton { TabIndex = 2 - i, Height = 20 }).ToArray();
            panel.Controls.AddRange(c);
            // Sized before it has a parent, as designer code does.
            panel.Size = new Size(100, 40);
            using (wForm form = Ui.Show(panel))
            {
                Assert.False(form.SuspendedLayout);
                panel.Width = 200;
                // Equal items of at most GDI.ItemHeight, 2 px apart, centred.
                int size = Math.Min(64, GDI.ItemHeight), left = (200 - 3 * (size + 2)) / 2 + 1;
                Assert.Equal(new[] { left + 2 * (size + 2), left + size + 2, left }, c.Select(b => b.Left));
                Assert.All(c, b => Assert.Equal(new Rectangle(b.Left, 10, size, 20), b.Bounds));
                // Stretched in a column: as wide as the panel less the spaces.
                panel.Orientation = OrientationEnum.Vertical;
                panel.Stretch = true;
                panel.Height = 150;
                int top = (150 - 3 * (size + 2)) / 2 + 1;
                Assert.Equal(new[] { top + 2 * (size + 2), top + size + 2, top }, c.Select(b => b.Top));
                Assert.All(c, b => Assert.Equal(new Rectangle(2, b.Top, 196, size), b.Bounds));
            }
        }

        [Fact]
        public void TextBoxOpensItsFieldOnFocusAndRaisesGotFocus()
        {
            var box = new wTextBox { Bounds = new Rectangle(0, 40, 100, 24), Text = "abc" };
            var other = new wButton { Bounds = new Rectangle(0, 0, 100, 30) };
            int got = 0;
            box.GotFocus += (s, e) => got++;
            using (Ui.Show(other, box))
            {
                other.Focus();
                box.Focus();
                Ui.Pump(50);
                Assert.Equal(1, got);
                Assert.True(box.Focused);
                Assert.Equal("abc", box.Controls.OfType<TextBox>().Single().Text);
            }
        }

        class FinalizedBox : wTextBoxBtn
        {
            public static bool ManagedDisposal;
            protected override void Dispose(bool disposing) { ManagedDisposal |= disposing; base.Dispose(disposing); }
        }

        static void Drop() { new FinalizedBox(); }

        [Fact]
        public void AnUndisposedControlIsFinalizedWithoutManagedDisposal()
        {
            // Made on another thread, so no stack here still holds it.
            var t = new Thread(Drop); t.Start(); t.Join();
            for (int i = 0; i < 3; i++) { GC.Collect(); GC.WaitForPendingFinalizers(); }
            Assert.False(FinalizedBox.ManagedDisposal);
        }

        [Fact]
        public void ListBoxSelectsWithKeysTapsAndDrags()
        {
            var list = new wListBox { Bounds = new Rectangle(0, 0, 150, 4 * GDI.ItemHeight) };
            int activated = 0;
            list.ItemActivate += (s, e) => activated++;
            using (Ui.Show(list))
            {
                for (int i = 0; i < 20; i++)
                    list.Add("Row " + i);
                Assert.Equal(19, list.SelectedIndex);
                Ui.Key(list, Keys.Down);
                Assert.Equal(0, list.SelectedIndex);
                Ui.Key(list, Keys.End);
                Ui.Char(list, '3');
                Assert.Equal(2, list.SelectedIndex);
                // Row 2 is now the top one: a tap selects the row below, a second tap activates it,
                // and so does its digit or Enter.
                Ui.Tap(list, 10, GDI.ItemHeight + 5);
                Assert.Equal(3, list.SelectedIndex);
                Assert.Equal(0, activated);
                Ui.Tap(list, 10, GDI.ItemHeight + 5);
                Ui.Char(list, '4');
                Ui.Char(list, '\r');
                Assert.Equal(3, activated);
                // A drag to the right pages on (a Right key) and selects nothing under the finger.
                Ui.Drag(list, 10, 5, 40, 5);
                Assert.Equal(7, list.SelectedIndex);
                // Without RoundScrool, Down on the last row stays there.
                list.RoundScrool = false;
                Ui.Key(list, Keys.End);
                Ui.Key(list, Keys.Down);
                Assert.Equal(19, list.SelectedIndex);
            }
        }

        [Fact]
        public void ValueControlStartsAfreshAfterAClearedDigitAndSelectsOnALongTap()
        {
            var vc = new wValueControl { Bounds = new Rectangle(0, 0, 240, 40), MinValue = 1, MaxValue = 500, Value = 5 };
            int selects = 0;
            vc.ItemSelect += (s, e) => selects++;
            using (Ui.Show(vc))
            {
                Ui.Key(vc, Keys.Back);
                Ui.Key(vc, Keys.D3);
                Assert.Equal(3, vc.Value);
                // A still press in the middle, held past the double-click time, selects.
                Ui.Msg(vc, 0x201, 1, 120, 20);
                Ui.Pump(SystemInformation.DoubleClickTime + 200);
                Ui.Msg(vc, 0x202, 0, 120, 20);
                Assert.Equal(1, selects);
            }
        }

        [Fact]
        public void ArrowStepsGoOnAfterAHandlerFails()
        {
            var vc = new wValueControl { Bounds = new Rectangle(0, 0, 240, 40), MaxValue = 10, Value = 5 };
            int calls = 0;
            vc.RightKey += (s, e) => { if (++calls == 1) throw new InvalidOperationException(); };
            using (Ui.Show(vc))
            {
                Ui.Key(vc, Keys.Right);
                Ui.Key(vc, Keys.Right);
                Assert.Equal(2, calls);
                Assert.Equal(7, vc.Value);
            }
        }

        [Fact]
        public void ListBoxFlicksFromWhereItIsAndTapsHitTheirRows()
        {
            var list = new wListBox { Bounds = new Rectangle(0, 0, 150, 4 * GDI.ItemHeight) };
            int activated = 0;
            list.ItemActivate += (s, e) => activated++;
            using (Ui.Show(list))
            {
                // Four rows fit: a flick up scrolls nothing, and a tap still hits the row under it.
                list.AddRange(new List<string> { "a", "b", "c", "d" });
                Ui.Drag(list, 10, 60, 10, 20);
                Ui.Pump(100);
                Ui.Tap(list, 10, GDI.ItemHeight + 5);
                Assert.Equal(1, list.SelectedIndex);
                // With nothing selected, a tap below the rows activates nothing, and a removal
                // leaves nothing selected.
                list.RemoveAt(3);
                list.SelectedIndex = -1;
                Ui.Tap(list, 10, 3 * GDI.ItemHeight + 5);
                Assert.Equal(0, activated);
                list.SelectedIndex = -1;
                list.RemoveAt(2);
                Assert.Equal("", list.Text);
                // Scrolled to the end by a key, a flick down moves a few rows from there.
                for (int i = 0; i < 20; i++)
                    list.Add("Row " + i);
                Ui.Drag(list, 10, 5, 10, 40);
                Ui.Pump(200);
                Ui.Tap(list, 10, 5);
                Assert.InRange(list.SelectedIndex, 14, 17);
            }
        }

        [Fact]
        public void SoftKeyMenuKeepsTheFormScrollingAndGoesBackOnZero()
        {
            var sub = new MenuItem("Sub", new[] { new MenuItem("One"), new MenuItem("Two") });
            int clicks = 0;
            foreach (MenuItem mi in sub.MenuItems)
                mi.Click += (s, e) => clicks++;
            using (wForm form = Ui.Show())
            {
                form.Menu = new MainMenu(new[] { new MenuItem("Play"), new MenuItem("Menu", new[] { new MenuItem("First"), sub }) });
                var menu = new wMenu { Parent = form };
                menu.SetActive(true);
                form.AutoScroll = true;
                // The left soft key stands for an item without subitems: no popup, and the form
                // still scrolls.
                form.Menu.MenuItems[0].PerformClick();
                Assert.True(form.AutoScroll);
                // '0' in a submenu is its back row: nothing runs and the top popup is left.
                form.Menu.MenuItems[1].PerformClick();
                Ui.Pump(50);
                Ui.Char(form.Controls.OfType<wPopupMenu>().Single(), '2');
                Ui.Pump(50);
                Ui.Char(form.Controls.OfType<wPopupMenu>().First(), '0');
                Ui.Pump(50);
                Assert.Equal(0, clicks);
                Assert.Single(form.Controls.OfType<wPopupMenu>());
                menu.HideTopMenu();
            }
        }

        [Fact]
        public void FormDragsRaiseTouchFlowAndArrowKeys()
        {
            using (var form = new RotatingForm())
            {
                var flows = new List<Direction>();
                var keys = new List<string>();
                int rotations = 0;
                form.TouchFlow += e => flows.Add(e.TouchFlowDirection);
                form.KeyDown += (s, e) => keys.Add("down " + e.KeyCode);
                form.KeyUp += (s, e) => keys.Add("up " + e.KeyCode);
                form.OrientationChanged += (s, e) => rotations += s == form ? 1 : 100;
                form.TfKeyOptions = new TouchFlowKeyOptions { kdLeft = true, kuLeft = true, kdUp = true };
                form.Show();
                Ui.Pump(50);
                // A mouse hovering across the form, no button held: nothing.
                Ui.Msg(form, 0x200, 0, 150, 10);
                Ui.Msg(form, 0x200, 0, 10, 150);
                // A 100 px drag to the left, a pixel at a time: a step each 30 px, a key-up at the end.
                Ui.Msg(form, 0x201, 1, 150, 100);
                for (int x = 149; x >= 50; x--)
                    Ui.Msg(form, 0x200, 1, x, 100);
                Ui.Msg(form, 0x202, 0, 50, 100);
                // Down 40 px: the step, with no keys set for it; a short tap: nothing.
                Ui.Drag(form, 50, 100, 50, 140);
                Ui.Tap(form, 50, 50);
                Assert.Equal("Left Left Left Down", string.Join(" ", flows));
                Assert.Equal(new[] { "down Left", "down Left", "down Left", "up Left" }, keys);
                form.Rotate();
                Assert.Equal(1, rotations);
            }
        }
    }
}
