/*
 * Shows a date as day, month name and year, lets the user step or type into one of those three
 * parts, and opens a calendar for picking. m_pos picks the part (0 day, 1 month, 2 year): Up and
 * Down move it, Left and Right step it through the base class's LeftKey and RightKey events into
 * AddDate, and typed digits build lastVal for SetDate. DrawBackFace works out where that part sits
 * in Text and highlights it. The calendar is a wMonthControl made on the first press, added to the
 * top-level control and reused.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
namespace solneVo.Controls
{
	[DesignTimeVisible(true)]
	public class wDateControl : wRLControl
	{

		/// <summary>
		/// Formatted with the current culture, so the month name, and the length of the month part,
		/// change with it.
		/// </summary>
		public const string c_format = "d. MMMM yyyy";
		/// <summary>
		/// Created lazily by CreateDayPicker and disposed with this control.
		/// </summary>
		private wMonthControl m_dayPicker;
		/// <summary>
		/// Raised only from the calendar's ValueChanged; setting Value directly raises TextChanged
		/// instead.
		/// </summary>
		public event
			EventHandler ValueChanged;
		public event
			EventHandler CloseUp;
		public event
			EventHandler DropDown;
		/// <summary>
		/// Part being edited: 0 day, 1 month, 2 year.
		/// </summary>
		private int m_pos = 0;


		public wDateControl()
		{
			this.Size = new System.Drawing.Size(85, 24);
			this.Value = System.DateTime.Now;
			this.LeftKey += new System.EventHandler(DatePicker_LeftKey);
			this.RightKey += new System.EventHandler(DatePicker_RightKey);
		}

		protected override void Dispose(bool disposing)
		{
			// The base is disposed before the calendar, and the field is cleared so a second
			// Dispose skips it.
			base.Dispose(disposing);
			if ((m_dayPicker != null))
			{
				m_dayPicker.Dispose();
				m_dayPicker = null;
			}
		}

		private void DatePicker_RightKey(object sender, EventArgs e)
		{
			AddDate(1);
		}

		private void DatePicker_LeftKey(object sender, EventArgs e)
		{
			AddDate(-1);
		}

		protected override void DrawBackFace(Graphics g)
		{
			int length;
			int start;
			length = 2;
			// Default highlight is two characters at three per part; the branches below replace it
			// for each part.
			start = m_pos * 3;

			if (m_pos == 0)
			{
				// Day digits only, without the dot: "12." gives 2 and "5." gives 1.
				length = (this.Value.ToString("d.").Length - 1);
			}
			if (m_pos == 1)
			{
				// The month starts after the day, its dot and the space. For "12. March", start is
				// 4 and length is 9 - 4 = 5.
				start = this.Value.ToString("d.").Length + 1;
				length = this.Value.ToString("d. MMMM").Length - start;
			}
			if (m_pos == 2)
			{
				// The year follows the month and its space: "12. March " gives start 10, length 4.
				start = this.Value.ToString("d. MMMM ").Length;
				length = 4;
			}
			DrawFace(g, start, length);
			if (this.Visible == true)
			{
				SizeF measureSize = g.MeasureString(Text, this.Font);
				// Text starts just past the left button area; for centred or right-aligned text,
				// left is moved to where the text is drawn.
				int left = cBtnHeight + 2;
				if (this.TextAlign == HorizontalAlignment.Center)
					left = (Width - (int)measureSize.Width) / 2;
				if (this.TextAlign == HorizontalAlignment.Right)
					left = Width - (int)measureSize.Width - cBtnHeight - 2;
				if (this.Focused == true && this.Enabled && start > -1)
				{
					wControls.DrawSelection(this, g, Text, start, length, left);
				}
			}
		}

		protected override void OnKeyDown(System.Windows.Forms.KeyEventArgs e)
		{
			switch (e.KeyCode)
			{
				case System.Windows.Forms.Keys.Down:
					m_pos += 1;
					lastVal = 0;
					// Past the year, the part wraps to the day and the key goes on to the base
					// class.
					if (m_pos == 3)
					{
						m_pos = 0;
						base.OnKeyDown(e);
					}
					break;
				case System.Windows.Forms.Keys.Up:
					m_pos -= 1;
					lastVal = 0;
					// Above the day, the part stays on the day and the key goes on to the base
					// class.
					if (m_pos < 0)
					{
						m_pos = 0;
						base.OnKeyDown(e);
					}
					break;
				case System.Windows.Forms.Keys.Right:
					// Steps the value only through the RightKey handler that the constructor
					// subscribes to AddDate.
					this.OnRightKey(this, new EventArgs());
					break;
				case System.Windows.Forms.Keys.Left:
					this.OnLeftKey(this, new EventArgs());
					break;
			}
			this.Invalidate();
		}
		int lastVal = 0;
		protected override void OnKeyPress(KeyPressEventArgs e)
		{
			if (e.KeyChar == (char)Keys.Return)
			{
				// Return behaves like a press and opens or closes the calendar.
				this.OnMouseDown(null);
			}
			if (e.KeyChar == (char)Keys.Back || e.KeyChar == (char)Keys.Escape)
			{
				e.Handled = true;
				m_pos = 0;
				lastVal = 0;
			}
			try
			{
				// '0' to '9' are the digit row; '`' to 'i' are the character codes of Keys.NumPad0
				// to NumPad9, so both give 0 to 9.
				if (wControls.IsNumericKey((System.Windows.Forms.Keys)(e.KeyChar)))
				{
					if (m_pos == -1)
					{
						m_pos = 0;
					}

					int digit = 0;


					if ((e.KeyChar >= '0') & (e.KeyChar <= '9'))
						digit = e.KeyChar - '0';
					if ((e.KeyChar >= '`') & (e.KeyChar <= 'i'))
						digit = e.KeyChar - '`';

					// Digits build one number for the current part: day 1, then 5, gives 15.
					lastVal = lastVal * 10 + digit;
					try
					{
						SetDate(lastVal);
					}
					catch
					{
						// When the built number is not valid, the typing starts again from this
						// digit alone: 1, 5, 7 on the day gives 157, which throws, so the day
						// becomes 7.
						lastVal = digit;
						SetDate(lastVal);
					}
				}
			}
			finally
			{
				// Redraws even when SetDate throws here again, such as month digit 9 in a year
				// that cannot hold it.
				this.Invalidate();
			}
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			// Digits typed after the calendar start afresh.
			lastVal = 0;
			// Without a top-level control there is nowhere to place the calendar, so nothing
			// opens.
			if (this.TopLevelControl == null)
			{
				return;
			}
			CreateDayPicker();
			if (m_dayPicker.Parent == null)
			{
				// Added once; later presses reuse the same control.
				this.TopLevelControl.Controls.Add(this.m_dayPicker);
			}

			Point tPoint = new Point(10, 10);

			// Fills the top-level client area with a 10 pixel margin on every side, matching
			// tPoint.
			m_dayPicker.Size = new Size((this.TopLevelControl.ClientRectangle.Width - 20), (this.TopLevelControl.ClientRectangle.Height - 20));
			// The second argument is true when the calendar is hidden at the time of the press.
			this.m_dayPicker.Display(this.Value, !this.m_dayPicker.Visible, tPoint.X, tPoint.Y, this.BackColor, this.ForeColor);

			// The calendar's visibility after Display decides which of DropDown or CloseUp is
			// raised.
			if (this.m_dayPicker.Visible && DropDown != null)
				DropDown(this, System.EventArgs.Empty);

			if (!this.m_dayPicker.Visible && CloseUp != null)
				CloseUp(this, System.EventArgs.Empty);

		}

		protected override void OnClick(EventArgs e)
		{
			// Takes focus only while the calendar is hidden.
			if (m_dayPicker != null)
				if (!m_dayPicker.Visible)
					Focus();
		}

		public override string Text
		{
			get
			{
				// Text has no setter here; it always follows Value.
				return this.Value.ToString(c_format);
			}
		}

		public new bool Enabled
		{
			get
			{
				return base.Enabled;
			}
			set
			{
				base.Enabled = value;
				// Redraws so the selection highlight, which needs Enabled, appears or disappears.
				this.Invalidate();
			}
		}

		public static DateTime MaxDateTime
		{
			get
			{
				return DateTime.MaxValue;
			}
		}

		public static DateTime MinDateTime
		{
			get
			{
				return DateTime.MinValue;
			}
		}

		public string Format
		{
			get
			{
				return c_format;
			}
		}
		private DateTime dateValue;
		public DateTime Value
		{
			get
			{
				return this.dateValue;
			}
			set
			{
				this.dateValue = value;
				// Raises TextChanged, not ValueChanged.
				this.OnTextChanged(new EventArgs());
			}
		}

		private void OnDayPickerCloseUp(object sender, EventArgs e)
		{
			if (this.CloseUp != null)
				this.CloseUp(this, System.EventArgs.Empty);
		}

		private void OnDayPickerValueChanged(object sender, EventArgs e)
		{
			this.Invalidate();
			if (this.ValueChanged != null)
				this.ValueChanged(this, e);
		}

		private void CreateDayPicker()
		{
			if (this.m_dayPicker == null)
			{
				this.m_dayPicker = new wMonthControl(this);
				this.m_dayPicker.CloseUp += new System.EventHandler(this.OnDayPickerCloseUp);
				this.m_dayPicker.ValueChanged += new System.EventHandler(this.OnDayPickerValueChanged);
			}
		}
		private void AddDate(int val)
		{
			try
			{
				switch (m_pos)
				{
					case 0:
						// AddMonths and AddYears keep the day within the new month, such as 31
						// March minus one month giving 28 or 29 February.
						this.Value = this.Value.AddDays(val);
						break;
					case 1:
						this.Value = this.Value.AddMonths(val);
						break;
					// A result outside DateTime's range throws; the empty catch leaves Value as it
					// was.
					case 2:
						this.Value = this.Value.AddYears(val);
						break;
				}
			}
			catch (Exception)
			{

			}
		}

		private void SetDate(int val)
		{
			// Zero is skipped so a leading 0 can be typed: 0 then 5 gives day 5. In April, typing
			// 3 then 1 gives 31, which throws, so the day becomes 1. A year passes through 2, 20,
			// 202 and 2024 while being typed. A new month or year clamps the day to its month's
			// end, as AddMonths does: 31 January with month 2 gives the last day of February.
			if (val == 0)
			{
				return;
			}
			switch (this.m_pos)
			{
				case 0:
					// A day beyond the month's end throws ArgumentOutOfRangeException, which
					// OnKeyPress catches to restart the typing.
					this.Value = new System.DateTime(this.Value.Year, this.Value.Month, val, this.Value.Hour, this.Value.Minute, this.Value.Second);
					break;
				case 1:
					this.Value = new System.DateTime(this.Value.Year, val, Math.Min(this.Value.Day, DateTime.DaysInMonth(this.Value.Year, val)), this.Value.Hour, this.Value.Minute, this.Value.Second);
					break;
				case 2:
					this.Value = new System.DateTime(val, this.Value.Month, Math.Min(this.Value.Day, DateTime.DaysInMonth(val, this.Value.Month)), this.Value.Hour, this.Value.Minute, this.Value.Second);
					break;
			}
		}
	}

}
