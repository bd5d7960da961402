/*
 * Shows a drop-down month calendar for a wDateControl owner and writes the picked date back to it.
 * Display places, colours and shows the popup with a starting date. Each paint recomputes the
 * grid's first date, then draws the caption, weekday header, a 6×7 grid of day numbers, the
 * selection, hover and today outlines, and a today label. Pressing a caption corner steps a month,
 * and pressing the label picks today. Any other press tracks the cell under the pointer until
 * release, which commits that date to the owner and closes the popup. Arrow keys move the
 * selection and Enter commits it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Globalization;
using solneVo.Drawing;
using ColorTranslator = solneVo.Drawing.ColorTranslator;

namespace solneVo.Controls
{
    internal class wMonthControl : wControl
    {
        /// <summary>
        /// Layout metrics in pixels. The non-const fields are static, so every instance shares
        /// them, and InitializeComponent and Display overwrite several of them.
        /// </summary>
        private class Const
        {
            public const int NumCols = 7;
            public const int NumRows = 6;
            public static int CaptionHeight = solneVo.Drawing.GDI.GetDpiY(28);
            public static Point DaysGrid = new Point(solneVo.Drawing.GDI.GetDpiX(6), solneVo.Drawing.GDI.GetDpiY(43));
            public static Size DaysCell = new Size(solneVo.Drawing.GDI.GetDpiX(22), solneVo.Drawing.GDI.GetDpiY(30));
            public static int BottomLabelsPosY;
            public static Size ArrowButtonOffset = new Size(3, 6);
            public static Size ArrowButtonSize = new Size(16, 15);
            public static Size ArrowPointsOffset = new Size(8, 9);
        }

        #region Events

        public event EventHandler CloseUp;
        public event EventHandler ValueChanged;

        #endregion

        #region Properties

        /// <summary>
        /// Captured once when the instance is created; the today outline and the bottom label use
        /// this value.
        /// </summary>
        private DateTime m_today = DateTime.Today;
        private DateTime m_curSel = DateTime.Today;
        /// <summary>
        /// Date under the pointer while tracking. It is set to DateTime.MinValue when the pointer
        /// is outside the grid, and GetDayIndex then falls out of range.
        /// </summary>
        private DateTime m_hoverSel = DateTime.Today;

        /// <summary>
        /// -1 never matches a real month, so the first DrawDays always fills m_days.
        /// </summary>
        private int m_curMonth = -1;
        private int m_curYear = -1;

        public DateTime Value
        {
            get
            {
                return m_curSel;
            }
            set
            {
                // Equal values are ignored. Any other value goes through UpdateCurSel, which
                // repaints and raises ValueChanged.
                if (value != m_curSel)
                {
                    UpdateCurSel(value);
                }
            }
        }

        #endregion

        #region Internals

        /// <summary>
        /// One date per grid cell (7 columns × 6 rows). Index 0 is m_firstDate and each next index
        /// is one day later.
        /// </summary>
        DateTime[] m_days = new DateTime[42];

        private Font m_font;
        private SolidBrush m_brush;
        private SolidBrush m_brushSelBack;
        private Pen m_penFrame;

        private wDateControl m_owner;
        private DateTime m_firstDate;
        private bool m_captureMouse;
        /// <summary>
        /// Starts at int.MaxValue so that, before the first paint sets it, no tap counts as a tap
        /// on the today label.
        /// </summary>
        private int m_labelTop = int.MaxValue;

        /// <summary>
        /// Bounds of the month and year words in the caption; DrawCaption recomputes them on every
        /// paint.
        /// </summary>
        private Rectangle m_rcMonth = Rectangle.Empty;
        private Rectangle m_rcYear = Rectangle.Empty;

        #endregion

        public wMonthControl(wDateControl dtp)
        {
            InitializeComponent(dtp);
        }

        /// <summary>
        /// The GDI objects are created lazily by CreateGdiObjects, so any of them may still be null
        /// here.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (m_font != null) m_font.Dispose();
            if (m_brush != null) m_brush.Dispose();
            if (m_brushSelBack != null) m_brushSelBack.Dispose();
            if (m_penFrame != null) m_penFrame.Dispose();
        }

        /// <summary>
        /// CaptionHeight becomes a tenth of the primary screen's working height after removing
        /// GetDpiY(20). With a 320 px working area and GetDpiY returning its argument,
        /// CaptionHeight is 30 and BottomLabelsPosY is 8*30-6 = 234. The grid then starts at y = 62
        /// and the control is 234+30+3 = 267 px tall. Day cells take the caption height.
        /// </summary>
        private void InitializeComponent(wDateControl dtp)
        {
            m_owner = dtp;
            this.Font = new Font(FontFamily.GenericSansSerif, 12, FontStyle.Bold);
            CreateGdiObjects();
            // MonthControl Values
            Visible = false;
            Location = new Point(0, 0);
            Const.CaptionHeight = (Screen.PrimaryScreen.WorkingArea.Height - GDI.GetDpiY(20)) / 10;
            Const.BottomLabelsPosY = 8 * Const.CaptionHeight - GDI.GetDpiY(6);
            Const.DaysCell.Height = Const.CaptionHeight;
            Const.DaysGrid.Y = Const.CaptionHeight + Const.CaptionHeight + 2;
            Size = new Size(Width, Const.BottomLabelsPosY + Const.CaptionHeight + 3);
            Const.ArrowButtonOffset.Height = (Const.CaptionHeight - Const.CaptionHeight) / 2;
            Const.ArrowButtonSize.Height = (int)(Const.CaptionHeight * 0.7);
            Const.ArrowPointsOffset.Height = Const.ArrowButtonOffset.Height + (Const.ArrowButtonSize.Height - 10) / 2;
        }

        #region Draw Control Interface

        /// <summary>
        /// The order matters. CalculateFirstDate must run before DrawDays and the selection
        /// painters, because they map dates to cells through m_firstDate. The outlines are painted
        /// after the day numbers so they sit on top, and the frame is drawn last.
        /// </summary>
        protected override void DrawBackFace(Graphics g)
        {
            base.DrawBackFace(g);
            if (Visible)
            {
                CreateGdiObjects();
                CalculateFirstDate();
                DrawCaption(g);
                DrawDaysOfWeek(g);
                DrawDays(g);
                DrawCurSelection(g);
                DrawHoverSelection(g, m_hoverSel, true);
                DrawTodaySelection(g);
                DrawBottomLabels(g);
                g.DrawRectangle(m_penFrame, 0, 0, Width - 1, Height - 1);
            }
        }

        /// <summary>
        /// Close and Display(false) both clear Enabled, so a popup that is already closing or
        /// hidden does not call Close again here.
        /// </summary>
        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);
            if (Enabled) Close();
        }

        #endregion

        #region Drawing methods

        /// <summary>
        /// The caption text is the selected month and year, centred. The month rectangle covers its
        /// leading part, and the year rectangle is aligned to the right end of the full string.
        /// </summary>
        private void DrawCaption(Graphics g)
        {
            g.FillRectangle(0, 0, Width, Const.CaptionHeight, BackColor);
            wControls.DrawArrows(g, new Rectangle(0, 0, Width, Const.CaptionHeight), true, BackColor,BackColor, cBtnHeight);

            string text = m_curSel.ToString("MMMM yyyy");
            Size s = g.MeasureString(text, Font).ToSize();
            int x = (Width - s.Width) / 2;
            int y = (Const.CaptionHeight - s.Height) / 2;
            g.DrawString(text, Font, ForeColor, x, y);

            // MonthCal
            text = m_curSel.ToString("MMMM");
            Size month = g.MeasureString(text, Font).ToSize();
            m_rcMonth.X = x;
            m_rcMonth.Y = y;
            m_rcMonth.Width = month.Width;
            m_rcMonth.Height = month.Height;

            // YearCal
            text = m_curSel.ToString("yyyy");
            Size year = g.MeasureString(text, Font).ToSize();
            m_rcYear.X = (x + s.Width) - year.Width;
            m_rcYear.Y = y;
            m_rcYear.Width = year.Width;
            m_rcYear.Height = year.Height;
        }

        // Draw weekdays labels
        private void DrawDaysOfWeek(Graphics g)
        {
            // Day names are read starting at the culture's first day of week and wrap from index 6
            // back to 0. With a Monday-first culture the header reads M T W T F S S.
            int iFirstDayOfWeek = (int)DateTimeFormatInfo.CurrentInfo.FirstDayOfWeek;
            string dow = "";
            for (int i = 0; i < 7; i++)
            {
                string dayName = DateTimeFormatInfo.CurrentInfo.DayNames[iFirstDayOfWeek];
                iFirstDayOfWeek++;
                if (iFirstDayOfWeek == 7)
                    iFirstDayOfWeek = 0;
                dow += dayName.Substring(0, 1).ToUpper();
            }

            Rectangle r = new Rectangle(0, Const.CaptionHeight, Width, Const.DaysCell.Height);
            g.FillRectangle(r, FillTypeEnum.GradientLabel, FillDirection.TopToBottom, BackColor, SystemColors.GrayText, true);
            
            r.Width = Const.DaysCell.Width;

            foreach (char c in dow)
            {
                g.DrawString(c.ToString(), r, Font, ForeColor, StringAlignment.Center, StringAlignment.Center, 0, 0);
                r.X += Const.DaysCell.Width;
            }

            g.DrawLine(m_penFrame, Const.DaysGrid.X, Const.DaysGrid.Y - 1, Width - Const.DaysGrid.X, Const.DaysGrid.Y - 1);
        }

        // Draw day numbers
        private void DrawDays(Graphics g)
        {
            // m_days is rebuilt only when the selected month or year differs from the cached one.
            // It uses the m_firstDate that DrawBackFace has just computed.
            if (m_curSel.Month != m_curMonth || m_curSel.Year != m_curYear)
            {
                CalculateDays();
                m_curMonth = m_curSel.Month;
                m_curYear = m_curSel.Year;
            }

            Point pt = Const.DaysGrid;

            for (int row = 0; row < Const.NumRows; row++)
            {
                for (int col = 0; col < Const.NumCols; col++)
                {
                    DateTime dt = m_days[row * Const.NumCols + col];
                    // Single-digit numbers shift right by 4 px so they sit roughly where two-digit
                    // numbers do.
                    int iOffset = (dt.Day < 10) ? 4 : 0;
                    // Leading and trailing days from the neighbouring months are greyed.
                    m_brush.Color = (dt.Month == m_curMonth) ? ForeColor : SystemColors.GrayText;
                    g.DrawString(dt.Day.ToString(), m_font, m_brush, pt.X + iOffset, pt.Y);
                    pt.X += Const.DaysCell.Width;
                }

                pt.X = Const.DaysGrid.X;
                // The row pitch is one cell height plus 1 px, the same pitch GetDayCellPosition
                // and the hit test use.
                pt.Y += Const.DaysCell.Height + 1;
            }
        }

        // Draw cur selection
        private void DrawDay(Graphics g, DateTime day, bool selected)
        {
            int iDay = GetDayIndex(day);
            Point pt = GetDayCellPosition(iDay);

            if (selected)
            {
                g.FillRectangle(new Rectangle(pt.X - 5, pt.Y, Const.DaysCell.Width, Const.DaysCell.Height), FillTypeEnum.GradientLabel, FillDirection.TopToBottom, ColorTranslator.ControlFaceColor, BackColor, false);
            }
            else
            {
                g.FillRectangle(pt.X - 5, pt.Y, Const.DaysCell.Width, Const.DaysCell.Height, BackColor);
            }

            if (day.Day < 10)
                pt.X = pt.X + 4;

            Color textColor = selected ? SystemColors.HighlightText : ForeColor;
            g.DrawString(day.Day.ToString(), m_font, textColor, pt.X, pt.Y);
        }

        /// <summary>
        /// The selected cell gets the gradient background, with its number drawn in BackColor so it
        /// stands out against the gradient.
        /// </summary>
        private void DrawCurSelection(Graphics g)
        {
            int iDay = GetDayIndex(m_curSel);
            Point pt = GetDayCellPosition(iDay);

            g.FillRectangle(new Rectangle(pt.X - 5, pt.Y, Const.DaysCell.Width, Const.DaysCell.Height), FillTypeEnum.GradientLabel, FillDirection.TopToBottom, ColorTranslator.ControlFaceColor, BackColor,false);

            if (m_curSel.Day < 10)
                pt.X = pt.X + 4;

            g.DrawString(m_curSel.Day.ToString(), m_font, BackColor, pt.X, pt.Y);
        }

        // Draw hover selection
        private void DrawHoverSelection(Graphics g, DateTime date, bool draw)
        {
            int iDay = GetDayIndex(date);
            // MinValue or a date outside the visible 42 days gives an index out of range; nothing
            // is drawn for it.
            if (iDay < 0 || iDay >= m_days.Length)
                return;

            Point pt = GetDayCellPosition(iDay);

            g.DrawRectangle(BackColor, draw ? ColorTranslator.ControlFaceColor : BackColor,pt.X - 5, pt.Y,Const.DaysCell.Width, Const.DaysCell.Height, BorderMode.FixedSingle,false);
        }

        private void DrawTodaySelection(Graphics g)
        {
            int iDay = GetDayIndex(m_today);
            if (iDay < 0 || iDay >= m_days.Length)
                return;

            // Only the month numbers are compared, so today is not outlined when it appears among
            // the grey days of a neighbouring month.
            if (m_today.Month != m_curSel.Month)
            {
               return;
            }

            Point pt = GetDayCellPosition(iDay);

            g.DrawRectangle(BackColor, ColorTranslator.ControlFaceColor, pt.X - 5, pt.Y, Const.DaysCell.Width, Const.DaysCell.Height, BorderMode.FixedSingle, false);
        }

        // Draw labels at the bottom
        private void DrawBottomLabels(Graphics g)
        {
            // Today's date, for example "5. March 2024", drawn bottom-centred GetDpiY(3) px above
            // the bottom edge.
            string s = string.Format("{0}", m_today.ToString("d. MMMM yyyy")); 

            m_brush.Color = this.ForeColor;
            // Taps from the label's top down pick today. BottomLabelsPosY lies inside the grid's
            // last row, so it cannot mark the label.
            m_labelTop = this.ClientRectangle.Height + GDI.GetDpiY(3) - g.MeasureString(s, this.Font).ToSize().Height;
            g.DrawString(s, this.ClientRectangle, this.Font, this.ForeColor, StringAlignment.Center, StringAlignment.Far, 0, GDI.GetDpiY(3));
        }

        #endregion

        #region Event handlers

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            // The top-left and top-right squares, each CaptionHeight wide, step one month.
            // AddMonths clamps the day, so 31 January goes forward to the last day of February.
            if (e.X < Const.CaptionHeight && e.Y < Const.CaptionHeight)
            {
                UpdateCurSel(m_curSel.AddMonths(-1));
            }
            else if (e.X > (Width - Const.CaptionHeight) && e.Y < Const.CaptionHeight)
            {
                UpdateCurSel(m_curSel.AddMonths(1));
            }
            else if (e.Y >= m_labelTop)
            {
                // A tap on the today label commits today to the owner at once and closes the
                // popup.
                UpdateCurSel(m_today);
                m_owner.Value = this.Value;
                Close();
            }
            else
            {
                // Any other press starts tracking. The hover outline follows the pointer until
                // release.
                m_captureMouse = true;
                UpdateHoverCell(e.X, e.Y);
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (m_captureMouse)
            {
                m_captureMouse = false;
                // Releasing over any of the 42 cells commits that date, even a grey day from
                // another month.
                int i = GetDayIndex(m_hoverSel);
                if (i >= 0 && i < 42)
                {
                    UpdateCurSel(m_hoverSel);
                    m_owner.Value = this.Value;
                    Close();
                }
                else
                {
                    // The date is unchanged, so this only repaints and resets the hover date to
                    // the selection, without raising ValueChanged.
                    UpdateCurSel(m_curSel);
                }
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (m_captureMouse)
            {
                UpdateHoverCell(e.X, e.Y);
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // switch date based on cursor keys
            int days = 0;
            switch (e.KeyCode)
            {
                case Keys.Left: days = -1; break;
                case Keys.Right: days = 1; break;
                case Keys.Up: days = -7; break;
                case Keys.Down: days = 7; break;
            }
            if (days != 0)
            {
                // AddDays crosses month and year ends. Pressing Right on 31 January gives 1
                // February.
                DateTime newDay = m_curSel.AddDays(days);
                if (m_curSel.Month != newDay.Month)
                {
                    // A new month needs a new grid, so the whole control is repainted.
                    UpdateCurSel(newDay);
                }
                else
                {
                    // Within the same month only the old and new cells are redrawn. m_curSel is
                    // assigned after drawing because DrawDay takes each date explicitly.
                    Graphics g = CreateGraphics();
                    try
                    {
                        DrawDay(g, m_curSel, false);
                        DrawDay(g, newDay, true);
                    }
                    finally
                    {
                        g.Dispose();
                    }
                    m_curSel = newDay;
                    // Moves the hover outline onto the new selection so the two stay together.
                    UpdateHoverCell(GetDayIndex(m_curSel));
                    if (ValueChanged!=null)
                        ValueChanged(this, EventArgs.Empty);
                }
            }
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            base.OnKeyPress(e);

            if (e.KeyChar == '\r')
            {
                m_owner.Value = this.Value; 
                Close();
            }
            // Backspace and Escape are only marked handled; neither one closes the popup here.
            if (e.KeyChar == (char)Keys.Back || e.KeyChar==(char)Keys.Escape)
            {
                e.Handled = true;
            }
        }

        #endregion

        /// <summary>
        /// For any first day other than Monday, the grid starts on the Sunday on or before the 1st.
        /// For Monday-first cultures there are two cases. If the 1st is a Monday, the grid starts 7
        /// days earlier, so a full week of the previous month shows. Otherwise the start moves from
        /// that Sunday to the Monday after it, or to the Monday 6 days before the 1st when the 1st
        /// is itself a Sunday. For a month starting on Wednesday, the Sunday before is 3 days back,
        /// and +1 gives the Monday 2 days before the 1st.
        /// </summary>
        private void CalculateFirstDate()
        {
            m_firstDate = new DateTime(m_curSel.Year, m_curSel.Month, 1);
            // adjust for the fact that first day of the week is not allways 0
            if (System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek != m_firstDate.DayOfWeek)
            {
                m_firstDate = m_firstDate.AddDays(-(int)m_firstDate.DayOfWeek);
            }

            // adjust for problems with the calendar and Monday first day of the week
            if (System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek == DayOfWeek.Monday)
            {
                if (m_firstDate.DayOfWeek == DayOfWeek.Monday)
                {
                    m_firstDate = m_firstDate.AddDays(-7);
                }
                else
                {
                    m_firstDate = m_firstDate.AddDays(m_firstDate.Day == 1 ? -6 : 1);
                }
            }
        }

        /// <summary>
        /// Fills every cell with consecutive dates from m_firstDate, so the grid spans exactly 42
        /// days.
        /// </summary>
        private void CalculateDays()
        {
            int size = m_days.Length;
            for (int i = 0; i < size; i++)
                m_days[i] = m_firstDate.AddDays(i);
        }

        /// <summary>
        /// Index 9 maps to column 2 and row 1. That gives x = DaysGrid.X + 2 cell widths and y =
        /// DaysGrid.Y + (cell height + 1).
        /// </summary>
        private Point GetDayCellPosition(int index)
        {
            Point pt = Const.DaysGrid;

            pt.X += (index % Const.NumCols) * Const.DaysCell.Width;
            pt.Y += (index / Const.NumCols) * (Const.DaysCell.Height + 1);
            return pt;
        }

        /// <summary>
        /// Each object is created only once. The brush colour is changed later by DrawDays and
        /// DrawBottomLabels as needed.
        /// </summary>
        private void CreateGdiObjects()
        {
            if (m_font == null)
                m_font = new Font(FontFamily.GenericSansSerif, 11, FontStyle.Regular);
            
            if (m_brush == null)
                m_brush = new SolidBrush(ForeColor);
            
            if (m_brushSelBack == null)
                m_brushSelBack = new SolidBrush(SystemColors.Highlight);
            if (m_penFrame == null)
                m_penFrame = new Pen(SystemColors.WindowFrame);
        }

        /// <summary>
        /// Invalidate followed by Update repaints at once, so the new month is on screen before
        /// ValueChanged fires. The event fires only for a different date.
        /// </summary>
        private void UpdateCurSel(DateTime newDate)
        {
            bool bChanged = m_curSel != newDate;
            m_curSel = newDate;
            m_hoverSel = m_curSel;
            Invalidate();
            Update();
            if (ValueChanged != null)
                if (bChanged)
                    ValueChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Whole days since m_firstDate, truncated. Dates before the grid give negative values and
        /// dates after it give 42 or more. The result is only meaningful after CalculateFirstDate
        /// has run for the current month.
        /// </summary>
        private int GetDayIndex(DateTime date)
        {
            return (int)(date.Subtract(m_firstDate).TotalDays);
        }

        /// <summary>
        /// Column is x divided by the cell width, and row is the offset below DaysGrid.Y divided by
        /// the row pitch. With 22×30 cells, a point 50 px right and 70 px below DaysGrid.Y gives
        /// column 2, row 2 and index 16. Rows past the sixth give indexes of 42 or more, which
        /// callers treat as no cell.
        /// </summary>
        private int GetDayIndex(int x, int y)
        {
            Rectangle rc = new Rectangle(0, Const.DaysGrid.Y, Const.DaysCell.Width * Const.NumCols, Const.BottomLabelsPosY);
            if (!rc.Contains(x, y))
                return -1;
            return (x / Const.DaysCell.Width) + ((y - Const.DaysGrid.Y) / (Const.DaysCell.Height + 1)) * Const.NumCols;
        }

        private void UpdateHoverCell(int x, int y)
        {
            int iDay = GetDayIndex(x, y);
            UpdateHoverCell(iDay);
        }

        /// <summary>
        /// Draws directly through CreateGraphics instead of invalidating. The old outline is erased
        /// before the new one is drawn. The today outline is then redrawn, because erasing an
        /// outline over today's cell paints over its outline too.
        /// </summary>
        private void UpdateHoverCell(int newIndex)
        {
            if (newIndex < 0 || newIndex >= m_days.Length)
            {
                // clear hover highlight
                Graphics g = CreateGraphics();
                DrawHoverSelection(g, m_hoverSel, false);
                DrawTodaySelection(g);
                g.Dispose();
                g = null;
                m_hoverSel = DateTime.MinValue;
            }
            else
            {
                if (m_hoverSel != m_days[newIndex])
                {
                    Graphics g = CreateGraphics();
                    DrawHoverSelection(g, m_hoverSel, false);
                    DrawHoverSelection(g, m_days[newIndex], true);
                    DrawTodaySelection(g);
                    g.Dispose();
                    g = null;
                    m_hoverSel = m_days[newIndex];
                }
            }
        }

        public void Display(DateTime val, bool visible, int x, int y, Color backColor, Color foreColor)
        {
            // The cell width comes from the current width. A width of 158 px gives (158-4)/7 = 22
            // px per column.
            Const.DaysCell.Width = (Width - 4) / Const.NumCols;
            Enabled = visible;

            if (visible)
            {
                // Setting Value may repaint and raise ValueChanged before the popup is shown.
                Value = val;
                m_captureMouse = false;
                BackColor = backColor;
                ForeColor = foreColor;
                Left = x;
                Top = y;
                BringToFront();
                m_hoverSel = m_curSel;
            }
            Visible = visible;
            // Focus comes after Visible, so a later focus loss closes the popup through
            // OnLostFocus.
            if (visible) Focus();
        }

        public void Close()
        {
            // CloseUp is raised while the popup is still enabled and visible. The popup is then
            // hidden, removed from its top-level container, and focus returns to the owner.
            if (CloseUp != null)
                CloseUp(this, EventArgs.Empty);
            Enabled = false;
            Hide();
            if (m_owner.TopLevelControl!=null)
            m_owner.TopLevelControl.Controls.Remove(this);
            // Sets the focus to the owner
            m_owner.Focus();
        }

    }
}
