using System;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using solneVo;
using solneVo.Controls;
using solneVo.Drawing;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The date, time and weekday controls on a shown wForm the size of the screen, driven through
    /// their own key and mouse handlers, in the culture each case names.
    /// </summary>
    public class DateTimeTests : IDisposable
    {
        readonly CultureInfo culture = Thread.CurrentThread.CurrentCulture;
        wForm form;

        public void Dispose()
        {
            form?.Dispose();
            Thread.CurrentThread.CurrentCulture = culture;
        }

        T Host<T>(T c, string cultureName) where T : Control
        {
            Thread.CurrentThread.CurrentCulture = new CultureInfo(cultureName);
            form = new wForm { StartPosition = FormStartPosition.Manual, Location = Point.Empty, Size = Screen.PrimaryScreen.WorkingArea.Size };
            c.SetBounds(5, 5, 300, 40);
            form.Controls.Add(c);
            form.Show();
            c.Focus();
            Ui.Pump(100);
            return c;
        }

        static void Raise(Control c, string handler, EventArgs e)
        {
            typeof(Control).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { e.GetType() }, null)
                .Invoke(c, new object[] { e });
            Ui.Pump(20);
        }

        static void Key(Control c, params Keys[] keys)
        {
            foreach (Keys k in keys)
                Raise(c, "OnKeyDown", new KeyEventArgs(k));
        }

        static void Type(Control c, string chars)
        {
            foreach (char ch in chars)
                Raise(c, "OnKeyPress", new KeyPressEventArgs(ch));
        }

        static MouseEventArgs At(Point p) => new MouseEventArgs(MouseButtons.Left, 1, p.X, p.Y, 0);

        static void Tap(Control c, Point p)
        {
            Raise(c, "OnMouseDown", At(p));
            Raise(c, "OnMouseUp", At(p));
        }

        Control Calendar => form.Controls.Cast<Control>().SingleOrDefault(c => c.GetType().Name == "wMonthControl");

        /// <summary>
        /// The middle of a day cell: the calendar's caption and weekday rows are each a tenth of the
        /// screen's working height (less 20 px), its cells a seventh of its width, rows 1 px apart.
        /// </summary>
        static Point Cell(Control calendar, int row, int col)
        {
            int cap = (Screen.PrimaryScreen.WorkingArea.Height - GDI.GetDpiY(20)) / 10;
            int w = (calendar.Width - 4) / 7;
            return new Point(col * w + w / 2, 2 * cap + 2 + row * (cap + 1) + cap / 2);
        }

        /// <summary>
        /// The slot of a time part: the text between the arrow zones is split evenly between them.
        /// </summary>
        static Point Slot(wTimeControl t, int part, int parts)
        {
            int w = (t.Width - 2 * t.cBtnHeight) / parts;
            return new Point(t.cBtnHeight + part * w + w / 2, t.Height / 2);
        }

        [Fact]
        public void DateEntryTakesDigitsArrowsAndACalendarPick()
        {
            var d = Host(new wDateControl(), "en-US");
            int drops = 0, closes = 0, changes = 0;
            d.DropDown += (s, e) => drops++;
            d.CloseUp += (s, e) => closes++;
            d.ValueChanged += (s, e) => changes++;
            d.Value = new DateTime(2024, 4, 15);

            Type(d, "07");
            Key(d, Keys.Down);
            Type(d, "11");
            Key(d, Keys.Down);
            Type(d, "2025");
            Key(d, Keys.Right);
            Assert.Equal("7. November 2026", d.Text);

            // Enter opens the calendar with the focus; its arrows move the day, Enter picks it.
            Type(d, "\r");
            Control calendar = Calendar;
            Assert.True(calendar.Visible && calendar.Focused);
            changes = 0;
            Key(calendar, Keys.Right, Keys.Down);
            Assert.Equal(2, changes);
            Type(calendar, "\r");
            Assert.Equal(new DateTime(2026, 11, 15), d.Value);
            Assert.Null(Calendar);
            Assert.True(d.Focused);

            // A tap opens it again; November 2026 starts on a Sunday, the top-left cell here.
            Tap(d, new Point(150, 20));
            Tap(calendar, Cell(calendar, 2, 3));
            Assert.Equal(new DateTime(2026, 11, 18), d.Value);
            Assert.Equal(2, drops);
            Assert.Equal(2, closes);
            Assert.Equal(3, changes);

            // The lower half of a sixth-row cell picks that day: May 2026's last row holds the 31st.
            d.Value = new DateTime(2026, 5, 10);
            Tap(d, new Point(150, 20));
            Point low = Cell(calendar, 5, 0), next = Cell(calendar, 6, 0);
            low.Y += (next.Y - low.Y) * 2 / 5;
            Tap(calendar, low);
            Assert.Equal(new DateTime(2026, 5, 31), d.Value);
            Assert.Null(Calendar);
        }

        [Fact]
        public void CalendarOfAMondayFirstCultureStartsOnTheMondayBeforeASundayFirst()
        {
            var d = Host(new wDateControl(), "de-DE");
            d.Value = new DateTime(2024, 9, 20);
            Type(d, "\r");
            Control calendar = Calendar;
            // Sunday, 1 September 2024 is the last cell of the first row.
            Tap(calendar, Cell(calendar, 0, 6));
            Assert.Equal(new DateTime(2024, 9, 1), d.Value);
            Type(d, "\r");
            Tap(calendar, Cell(calendar, 0, 0));
            Assert.Equal(new DateTime(2024, 8, 26), d.Value);
        }

        [Fact]
        public void DigitsOfANewPartStartAfresh()
        {
            var d = Host(new wDateControl(), "en-US");
            d.Value = new DateTime(2024, 4, 15);
            Type(d, "12");
            Key(d, Keys.Down, Keys.Down);
            Type(d, "2025");
            Assert.Equal(new DateTime(2025, 4, 12), d.Value);
            // So do the day's digits after a pick in the calendar.
            Key(d, Keys.Down);
            Type(d, "1\r");
            Key(Calendar, Keys.Right);
            Type(Calendar, "\r");
            Type(d, "5");
            Assert.Equal(new DateTime(2025, 4, 5), d.Value);

            var t = new wTimeControl { Value = new DateTime(2024, 4, 15, 9, 5, 7) };
            t.SetBounds(5, 55, 300, 40);
            form.Controls.Add(t);
            Type(t, "1");
            Tap(t, Slot(t, 1, 3));
            Type(t, "5");
            Assert.Equal("1:05 AM", t.Text);
        }

        [Fact]
        public void DigitsPastAPartsLimitRestartWithTheLastDigit()
        {
            var d = Host(new wDateControl(), "en-US");
            d.Value = new DateTime(2024, 4, 15);
            // There is no 31 April: 3 then 1 gives the 1st; a leading 0 waits for the next digit.
            Type(d, "31");
            Assert.Equal(1, d.Value.Day);
            Type(d, "\b05");
            Assert.Equal(5, d.Value.Day);
            // On the 31st, a month of fewer days takes its last day.
            d.Value = new DateTime(2024, 1, 31);
            Key(d, Keys.Down);
            Type(d, "2");
            Assert.Equal(new DateTime(2024, 2, 29), d.Value);
            // A step past the last date is ignored.
            d.Value = DateTime.MaxValue.Date;
            Key(d, Keys.Right);
            Assert.Equal(DateTime.MaxValue.Date, d.Value);

            var t = new wTimeControl { Value = new DateTime(2024, 4, 15, 9, 5, 7) };
            t.SetBounds(5, 55, 300, 40);
            form.Controls.Add(t);
            Type(t, "25");
            Assert.Equal(5, t.Value.Hour);
        }

        [Fact]
        public void TimeEntryTakesDigitsArrowsTapsAndRepeats()
        {
            var t = Host(new wTimeControl(), "en-US");
            t.Value = new DateTime(2024, 4, 15, 9, 5, 7);
            Assert.Equal("9:05 AM", t.Text);
            // Short: hours, minutes, then AM/PM; Down past the last part comes back to hours.
            Type(t, "11");
            Key(t, Keys.Down);
            Type(t, "42");
            Key(t, Keys.Down, Keys.Right, Keys.Down, Keys.Right);
            Assert.Equal("12:42 AM", t.Text);

            // Long adds seconds before AM/PM.
            t.Format = DatePickerFormat.Long;
            Tap(t, Slot(t, 2, 4));
            Type(t, "30");
            Key(t, Keys.Left);
            Assert.Equal("12:42:29 AM", t.Text);

            // Holding the right arrow steps the seconds until it is let go.
            var right = new Point(t.Width - 5, t.Height / 2);
            Raise(t, "OnMouseDown", At(right));
            Ui.Pump(SystemInformation.DoubleClickTime + 400);
            Raise(t, "OnMouseUp", At(right));
            Ui.Pump(200);
            DateTime held = t.Value;
            Ui.Pump(200);
            Assert.Equal(held, t.Value);
            Assert.True(held > new DateTime(2024, 4, 16, 0, 42, 31));

            // A 24-hour culture has no AM/PM part: two Downs come back to hours.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            t.Value = new DateTime(2024, 4, 15, 9, 5, 7);
            t.Format = DatePickerFormat.Short;
            Tap(t, Slot(t, 0, 2));
            Key(t, Keys.Down, Keys.Down);
            Type(t, "17");
            Assert.Equal("17:05", t.Text);
        }

        [Fact]
        public void WeekDayStripTogglesDaysByKeyAndTap()
        {
            var w = Host(new wWeekDayControl(), "de-DE");
            // Space and Enter toggle the day under the cursor and move it on.
            Key(w, Keys.Space, Keys.Right, Keys.Return);
            Assert.Equal("1010000", w.Text);
            // A tap puts the cursor on the tapped day, the click then toggles it.
            Raise(w, "OnMouseDown", At(new Point(w.Width - 5, 10)));
            Raise(w, "OnClick", EventArgs.Empty);
            Assert.Equal("1010001", w.Text);
            // The cursor wraps: left of Monday is Sunday.
            Key(w, Keys.Left, Keys.Space);
            Assert.Equal("1010000", w.Text);

            w.Text = "0101010";
            w.Text = "11";
            Assert.Equal("0101010", w.Text);
        }
    }
}
