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

namespace Tests
{
    /// <summary>
    /// Drives controls on a shown form with window messages, as the windowing system delivers a
    /// tap or a key, and answers modal dialogs from a timer.
    /// </summary>
    static class Ui
    {
        public static wForm Show(params Control[] controls)
        {
            var form = new wForm { StartPosition = FormStartPosition.Manual, Location = new Point(0, 0) };
            form.Controls.AddRange(controls);
            form.Show();
            Pump();
            return form;
        }

        public static void Pump(int ms = 50)
        {
            Stopwatch watch = Stopwatch.StartNew();
            do
            {
                Application.DoEvents();
                Thread.Sleep(5);
            } while (watch.ElapsedMilliseconds < ms);
        }

        public static void Msg(Control c, int msg, int wParam, int x = 0, int y = 0)
        {
            Message m = Message.Create(c.Handle, msg, (IntPtr)wParam, (IntPtr)((y << 16) | x));
            c.WindowTarget.OnMessage(ref m);
        }

        public static void Tap(Control c, int x, int y)
        {
            Msg(c, 0x201, 1, x, y);
            Msg(c, 0x202, 0, x, y);
        }

        public static void Key(Control c, Keys key)
        {
            Msg(c, 0x100, (int)key);
            Msg(c, 0x101, (int)key);
        }

        public static void Char(Control c, char ch)
        {
            Msg(c, 0x102, ch);
        }

        /// <summary>
        /// Opens the list dialog's Menu soft key and picks a row of it by its digit.
        /// </summary>
        public static void Popup(Form f, char digit)
        {
            f.Menu.MenuItems[1].PerformClick();
            Pump();
            Char(f.Controls.OfType<wPopupMenu>().Last(), digit);
            Pump();
        }

        /// <summary>
        /// Types a line into the list dialog's open editor and commits it with Enter.
        /// </summary>
        public static void Commit(solneVo.Dialogs.wListBoxDialog f, string text)
        {
            TextBox editor = f.MainCtrl.Controls.OfType<TextBox>().Single();
            Assert.True(editor.Visible);
            editor.Text = text;
            Char(editor, '\r');
        }

        /// <summary>
        /// Runs one step a tick on the next dialog of type T that shows; one that is still open
        /// 10 s after the last step is aborted.
        /// </summary>
        public static void Answer<T>(params Action<T>[] steps) where T : Form
        {
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            int i = 0, idle = 0;
            T f = null;
            timer.Tick += (s, e) =>
            {
                f = f ?? Application.OpenForms.OfType<T>().FirstOrDefault(x => x.Visible);
                if (f == null)
                {
                    if (++idle > 100)
                        timer.Dispose();
                    return;
                }
                if (f.IsDisposed || !f.Visible)
                {
                    timer.Dispose();
                    return;
                }
                if (i < steps.Length)
                    steps[i](f);
                else if (i > steps.Length + 100)
                    f.DialogResult = DialogResult.Abort;
                i++;
            };
            timer.Start();
        }
    }

    public class LabelsButtonsTests
    {
        [Fact]
        public void Placeholder()
        {
        }
    }
}
