/*
 * Shows a time as hours, minutes, optionally seconds, and an AM/PM marker when the current culture
 * uses one, and lets the user edit one part at a time. m_pos picks the part, set by Up and Down,
 * by a click on one of the equal-width columns between the side buttons, or cleared to -1 by
 * Backspace or Escape. Left and Right reach AddTime through the base class's LeftKey and RightKey
 * events, and typed digits build lastVal for SetTime. DrawBackFace finds each part in the
 * culture's short or long time string and highlights it. Format decides whether seconds exist,
 * which shifts the AM/PM part from 2 to 3.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using System.Globalization;
using Microsoft.WindowsCE.Forms;
namespace solneVo.Controls
{
	[DesignTimeVisible(true)]
	public class wTimeControl : wRLControl
	{

		private DatePickerFormat m_format;

		/// <summary>
		/// -1 means no part is selected; 0 is hours, 1 minutes, 2 seconds (Long) or AM/PM (Short),
		/// and 3 AM/PM (Long).
		/// </summary>
		private int m_pos;
		/// <summary>
		/// Writing this field directly skips the redraw and TextChanged that Value raises.
		/// </summary>
		public DateTime m_value;


		public wTimeControl()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			this.Value = System.DateTime.Now;
			this.Format = DatePickerFormat.Short;
			this.Size = new System.Drawing.Size(85, 24);
			this.LeftKey += new System.EventHandler(this.TimePicker_LeftKey);
			this.RightKey += new System.EventHandler(this.TimePicker_RightKey);
			this.Font = new Font(System.Drawing.FontFamily.GenericSansSerif, 16F, System.Drawing.FontStyle.Bold);
			this.TouchKeyPress = false;
		}

		private void TimePicker_RightKey(object sender, EventArgs e)
		{
			AddTime(1);
		}

		private void TimePicker_LeftKey(object sender, EventArgs e)
		{
			AddTime(-1);
		}

		public override string Text
		{
			get
			{
				if (this.m_format != DatePickerFormat.Short)
				{
					// Any format other than Short uses the long time string.
					return this.Value.ToLongTimeString();
				}
				else
				{
					return this.Value.ToShortTimeString();
				}
			}
			// Ignores assignments; the text always follows Value.
			set
			{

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
				this.Invalidate();
			}
		}

		public DatePickerFormat Format
		{
			get
			{
				return this.m_format;
			}
			set
			{
				this.m_format = value;
				this.Invalidate();
			}
		}

		public DateTime Value
		{
			get
			{
				return this.m_value;
			}
			set
			{
				this.m_value = value;
				this.Invalidate();
				OnTextChanged(new EventArgs());
			}
		}

		public bool ShowsAmPm
		{
			get
			{
				// A culture with no AM or PM designator never shows a marker.
				if (System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.AMDesignator == "" || System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.PMDesignator == "")
				{
					return false;
				}
				// Compares without case, so "PM" in the text matches "pm".
				return this.Text.ToLower().IndexOf(System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.AMDesignator.ToLower()) != -1 || this.Text.ToLower().IndexOf(System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.PMDesignator.ToLower()) != -1;
			}
		}

		protected override void DrawBackFace(Graphics g)
		{
			string TimeSep = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.TimeSeparator;
			string PM = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.PMDesignator.ToLower();
			string AM = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.AMDesignator.ToLower();

			string Str;
			int length;
			int start;
			if (m_format != DatePickerFormat.Long)
			{
				Str = this.Value.ToShortTimeString();
			}
			else
			{
				Str = this.Value.ToLongTimeString();
			}
			// The highlight covers length characters of Str from index start. The default covers
			// two-character parts spaced three apart. With m_pos -1, start is -3 and no selection
			// is drawn.
			length = 2;
			start = this.m_pos * 3;
			if (this.m_pos == 0)
			{
				// Hour digits up to the first separator: "10:35 PM" gives 2 and "9:35" gives 1.
				length = Str.IndexOf(TimeSep);
			}
			if (this.m_pos == 1)
			{

				// Minutes follow the first separator: start 3 in "10:35 PM", with the default
				// length 2.
				start = Str.IndexOf(TimeSep) + 1;
			}
			if (this.m_pos == 2 & this.m_format == DatePickerFormat.Long)
			{
				// Seconds follow the second separator: start 6 in "10:35:20 PM".
				start = Str.IndexOf(TimeSep, Str.IndexOf(TimeSep) + 1) + 1;
			}
			if (this.m_pos == 2 & ShowsAmPm & this.m_format == DatePickerFormat.Short)
			{
				// The marker is found by searching for PM first and then AM; in Short the length
				// stays 2.
				start = Str.ToLower().IndexOf(PM);
				if (start == -1)
				{
					start = Str.ToLower().IndexOf(AM);
				}
			}
			if (this.m_pos == 3 && ShowsAmPm && this.m_format == DatePickerFormat.Long)
			{
				start = Str.ToLower().IndexOf(PM);
				if (start == -1)
				{
					start = Str.ToLower().IndexOf(AM);
					length = AM.Length;
				}
				else
				{
					length = PM.Length;
				}
			}
			DrawFace(g, start, length);

			if (this.Visible == true)
			{
				SizeF measureSize = g.MeasureString(Text, this.Font);
				int left = cBtnHeight + 2;
				if (this.TextAlign == HorizontalAlignment.Center)
					left = (Width - (int)measureSize.Width) / 2;
				if (this.TextAlign == HorizontalAlignment.Right)
					left = Width - (int)measureSize.Width - cBtnHeight - 2;
				if (this.Focused == true && Enabled && start > -1)
					wControls.DrawSelection(this, g, Text, start, length, left);
				// The right button is drawn after the selection on every visible repaint.
				wControls.DrawRightRLButton(g, this);
			}
		}

		protected override void OnKeyDown(System.Windows.Forms.KeyEventArgs e)
		{

			switch (e.KeyCode)
			{
				case System.Windows.Forms.Keys.Down:
					this.m_pos += 1;
					lastVal = 0;
					// && binds tighter than ||, so this wraps after the last part: after 2 parts
					// for Short, 3 for Long, plus one more when the AM/PM marker shows.
					if ((this.m_pos == 3 || (this.m_format == DatePickerFormat.Short && this.m_pos == 2))
						 && ((ShowsAmPm == false)) || ((this.m_pos == 4 || (this.m_format == DatePickerFormat.Short && this.m_pos == 3)) && ShowsAmPm))
					{
						this.m_pos = 0;
						base.OnKeyDown(e);
					}
					break;
				case System.Windows.Forms.Keys.Up:
					this.m_pos -= 1;
					lastVal = 0;
					if (this.m_pos < 0)
					{
						this.m_pos = 0;
						base.OnKeyDown(e);
					}
					break;
				case System.Windows.Forms.Keys.Right:
					this.OnRightKey(this, new EventArgs());
					break;
				case System.Windows.Forms.Keys.Left:
					this.OnLeftKey(this, new EventArgs());
					break;
			}
			this.Invalidate();
		}
		private int lastVal;
		protected override void OnKeyPress(KeyPressEventArgs e)
		{
			base.OnKeyPress(e);
			try
			{
				if (e.KeyChar == (char)Keys.Back || e.KeyChar == (char)Keys.Escape)
				{
					e.Handled = true;
					// Unlike the date control, this clears the selection; the next digit reselects
					// the hours.
					this.m_pos = -1;
					lastVal = 0;
				}
				if (wControls.IsNumericKey((System.Windows.Forms.Keys)(e.KeyChar)))
				{
					if (this.m_pos == -1)
					{
						this.m_pos = 0;
					}

					int digit = 0;


					if ((e.KeyChar >= '0') & (e.KeyChar <= '9'))
						digit = e.KeyChar - '0';
					if ((e.KeyChar >= '`') & (e.KeyChar <= 'i'))
						digit = e.KeyChar - '`';

					// Digits build one number per part: on the hours, 1 then 5 sets 15, which is 3
					// PM.
					lastVal = lastVal * 10 + digit;
					try
					{
						SetTime(lastVal);
					}
					catch
					{
						// An invalid number restarts the typing from this digit: 2, 5 on the hours
						// gives 25, which throws, so the hour becomes 5.
						lastVal = digit;
						SetTime(lastVal);
					}

				}
			}
			finally
			{
				this.Invalidate();

			}
		}


		protected override void OnMouseDown(MouseEventArgs e)
		{
			// Presses within cBtnHeight of either edge are the button areas and go to the base
			// class.
			if (e.X > this.Width - cBtnHeight | e.X < cBtnHeight)
			{
				base.OnMouseDown(e);
			}
			else
			{
				Focus();
				int tItems = 2;

				if (this.m_format == DatePickerFormat.Short & ShowsAmPm == true)
				{
					tItems = 3;
				}

				if (this.m_format == DatePickerFormat.Long)
				{
					tItems = ShowsAmPm ? 4 : 3;
				}

				this.m_pos = -1;
				lastVal = 0;
				int tWidth;

				// Splits the space between the two button areas into equal columns, one per part.
				tWidth = (this.Width - this.cBtnHeight * 2) / tItems;

				for (int cind = 0; cind < tItems; cind++)
				{
					// Keeps the last column whose left edge is left of the press: with Width 200,
					// cBtnHeight 20 and 3 parts, tWidth is 53 and X 100 selects part 1.
					if (e.X > this.cBtnHeight + cind * tWidth)
						this.m_pos = cind;
				}
			}
			this.Invalidate();
		}

		private void AddTime(int val)
		{
			try
			{
				switch (this.m_pos)
				{
					case 0:
						// A hour or minute step carries into the next unit, and can change the
						// date at midnight.
						this.Value = this.Value.AddHours(val);
						break;
					case 1:
						this.Value = this.Value.AddMinutes(val);
						break;
				}
				if (this.m_format == DatePickerFormat.Long & this.m_pos == 2)
				{
					this.Value = this.Value.AddSeconds(val);
				}
				if (this.m_format == DatePickerFormat.Short & ShowsAmPm == true && this.m_pos == 2)
				{
					// Moving between AM and PM is a 12 hour shift, which crosses midnight: 11 PM
					// plus one step gives 11 AM the next day.
					this.Value = this.Value.AddHours(12 * val);
				}
				if (this.m_format == DatePickerFormat.Long && ShowsAmPm == true && this.m_pos == 3)
				{
					this.Value = this.Value.AddHours(12 * val);
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// The DateTime constructor throws for an hour above 23 or a minute or second above 59, and
		/// OnKeyPress relies on that. Other positions, and the AM/PM part of Short, do nothing.
		/// </summary>
		private void SetTime(int val)
		{
			// Hours are set as 0 to 23, whatever the display uses.
			switch (this.m_pos)
			{
				case 0:
					this.Value = new System.DateTime(this.Value.Year, this.Value.Month, this.Value.Day, val, this.Value.Minute, this.Value.Second);
					break;
				case 1:
					this.Value = new System.DateTime(this.Value.Year, this.Value.Month, this.Value.Day, this.Value.Hour, val, this.Value.Second);
					break;
				case 2:
					if (this.m_format != DatePickerFormat.Short)
						this.Value = new System.DateTime(this.Value.Year, this.Value.Month, this.Value.Day, this.Value.Hour, this.Value.Minute, val);
					break;
			}
		}
	}
}
