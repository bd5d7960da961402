using System;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using solneVo.Controls;
using Xunit;
using Xunit.Abstractions;

namespace Tests
{
    public class DateTimeTests
    {
        readonly ITestOutputHelper o;
        public DateTimeTests(ITestOutputHelper o) { this.o = o; }

        static void Raise(Control c, string handler, EventArgs e)
        {
            typeof(Control).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { e.GetType() == typeof(MouseEventArgs) ? typeof(MouseEventArgs) : e.GetType() }, null).Invoke(c, new object[] { e });
        }
        static void Key(Control c, Keys k) { Raise(c, "OnKeyDown", new KeyEventArgs(k)); Pump(); }
        static void Type(Control c, string s) { foreach (char ch in s) { Raise(c, "OnKeyPress", new KeyPressEventArgs(ch)); Pump(); } }
        static void Tap(Control c, int x, int y)
        {
            Raise(c, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, x, y, 0)); Pump();
            Raise(c, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, x, y, 0)); Pump();
        }
        static void Pump(int ms = 30)
        {
            for (var sw = Stopwatch.StartNew(); sw.ElapsedMilliseconds < ms;) { Application.DoEvents(); Thread.Sleep(5); }
        }
        static void Shot(string name)
        {
            if (Environment.GetEnvironmentVariable("DISPLAY") == ":61")
                Process.Start("import", "-window root /tmp/dtx/" + name + ".png").WaitForExit();
        }
        static Form Host(Control c)
        {
            var f = new solneVo.wForm { StartPosition = FormStartPosition.Manual, Location = new Point(0, 0), Size = Screen.PrimaryScreen.WorkingArea.Size };
            c.Location = new Point(5, 5); c.Width = 230; c.Height = 40;
            f.Controls.Add(c);
            f.Show(); Pump(200); c.Focus(); Pump(100);
            return f;
        }

        [Fact]
        public void ExploreDate()
        {
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            var d = new wDateControl();
            using (Form f = Host(d))
            {
                d.Value = new DateTime(2024, 4, 15);
                o.WriteLine(d.Text);
                Type(d, "5"); o.WriteLine("day 5: " + d.Text);
                Key(d, Keys.Down); Key(d, Keys.Down);
                Type(d, "2024"); o.WriteLine("year 2024: " + d.Text);
                Shot("date1");
                Key(d, Keys.Up); Type(d, "7"); o.WriteLine("month 7: " + d.Text);
                Key(d, Keys.Right); o.WriteLine("month+1: " + d.Text);
                int drop = 0, close = 0, changed = 0;
                d.DropDown += (s, e) => drop++; d.CloseUp += (s, e) => { close++; o.WriteLine("CLOSEUP " + Environment.StackTrace); }; d.ValueChanged += (s, e) => changed++;
                Type(d, "\r"); Pump(200);
                Control pop = null; foreach (Control c in f.Controls) if (c != d) pop = c;
                o.WriteLine("popfocused " + pop.Focused + " drop " + drop + " pop " + pop + " vis " + pop?.Visible + " " + pop?.Bounds);
                Shot("date2");
                Key(pop, Keys.Right); Key(pop, Keys.Down); o.WriteLine("changed " + changed + " val " + d.Value);
                Shot("date3");
                o.WriteLine("pop " + pop.Bounds + " f " + f.ClientSize); Tap(pop, 100, 150); Pump(200);
                o.WriteLine("after tap close " + close + " val " + d.Value + " changed " + changed + " popvis " + pop.Visible + " inform " + (pop.Parent != null));
                Shot("date4");
            }
        }

        [Fact]
        public void ExploreYear()
        {
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            var d = new wDateControl();
            using (Form f = Host(d))
            {
                d.Value = new DateTime(2024, 4, 15);
                Type(d, "3"); Key(d, Keys.Down); Key(d, Keys.Down);
                try { Type(d, "7"); o.WriteLine("year 7: " + d.Text); d.Refresh(); Pump(100); Shot("year7"); } catch (Exception ex) { o.WriteLine("THROW " + ex); }
            }
        }

        [Fact]
        public void ExploreTime()
        {
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            var t = new wTimeControl();
            using (Form f = Host(t))
            {
                t.Value = new DateTime(2024, 4, 15, 9, 5, 7);
                o.WriteLine(t.Text + " mil " + t.IsMilitaryTime);
                Shot("time1");
                t.Format = DatePickerFormat.Long; Pump(100);
                o.WriteLine(t.Text);
                Type(t, "11"); o.WriteLine("h 11: " + t.Text);
                Key(t, Keys.Down); Type(t, "42"); o.WriteLine("m 42: " + t.Text);
                Key(t, Keys.Down); Type(t, "30"); o.WriteLine("s 30: " + t.Text);
                Key(t, Keys.Down); Key(t, Keys.Right); o.WriteLine("pm: " + t.Text);
                Shot("time2");
                t.Width = 230;
                Tap(t, 120, 10); Key(t, Keys.Left); o.WriteLine("tap mid, left: " + t.Text);
                var before = t.Value;
                Raise(t, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 225, 10, 0));
                Pump(1500);
                Raise(t, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 225, 10, 0));
                Pump(300);
                o.WriteLine("repeat: " + before + " -> " + t.Value);
                Shot("time3");
            }
        }

        [Fact]
        public void ExploreWeek()
        {
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            var w = new wWeekDayControl();
            using (Form f = Host(w))
            {
                w.Height = 30;
                Key(w, Keys.Space); Key(w, Keys.Right); Key(w, Keys.Return);
                o.WriteLine(w.Text);
                Shot("week1");
                Raise(w, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 200, 10, 0)); Raise(w, "OnClick", EventArgs.Empty); Pump();
                o.WriteLine(w.Text);
                w.Text = "0101010"; Pump(100); o.WriteLine(w.Text);
                Shot("week2");
            }
        }
    }
}
