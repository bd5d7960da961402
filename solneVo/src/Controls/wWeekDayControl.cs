/*
 * Offers seven toggle cells, ordered from the culture's first day of week, for choosing a set of
 * weekdays. Pressing the mouse moves the cursor to the cell under the pointer, and the click that
 * follows toggles that cell and advances the cursor. Left and Right move the cursor around the
 * seven cells, and Enter or Space toggle. Text reads and writes the choices as seven '0'/'1'
 * characters.
 */
using System;
using solneVo.Drawing;
using System.Windows.Forms;
using System.Globalization;
using System.Drawing;
using System.ComponentModel;

namespace solneVo.Controls
{
     [DesignTimeVisible(true)]
     public class wWeekDayControl : wControl
    {

        /// <summary>
        /// Recomputed as Width/7 on every paint. Starting at 1 keeps a mouse press before the first
        /// paint from dividing by zero.
        /// </summary>
        int dayWidth = 1;
        /// <summary>
        /// Indexed by display column, not by DayOfWeek value, so position 0 is the culture's first
        /// day of week.
        /// </summary>
        readonly bool[] bdays = new bool[7];
        int m_pos;
        #region  drawings

        protected override void  DrawBackFace(Graphics g)
        {
            base.DrawBackFace(g);

            DrawDaysOfWeek(g);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);

            switch (e.KeyCode)
            {
                case Keys.Right:
                    NextPos();
                    break;
                case Keys.Left:
                    PrevPos();
                    break;
                case Keys.Return:
                case Keys.Space:
                    SwitchDay();
                    break;
                case Keys.Up:
                    break;
                    
            }

            Invalidate();
        }

        private void SwitchDay()
        {
            // After toggling, the cursor advances so repeated presses toggle consecutive days.
            bdays[m_pos] = !bdays[m_pos];
            NextPos();
        }

        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
            // OnMouseDown has already moved the cursor to the pressed cell, so the click toggles
            // that cell.
            SwitchDay();
            Invalidate();
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            // Clamped to a valid column. With Width 140, dayWidth is 20 and x = 135 gives 6.
            int iDay = e.X / dayWidth;
            if (iDay > 6)
                iDay = 6;
            if (iDay < 0)
                iDay = 0;
             m_pos = iDay;
             Invalidate();
            base.OnMouseDown(e);
        }

        private void PrevPos()
        {
            if (m_pos == 0)
            {
                m_pos = 6;
                return;
            }
            m_pos--;
        }

        private void NextPos()
        {
            if (m_pos == 6)
            {
                m_pos = 0;
                return;
            }
            m_pos++;

        }

        private void DrawDaysOfWeek(Graphics g)
        {
            int iFirstDayOfWeek = (int)DateTimeFormatInfo.CurrentInfo.FirstDayOfWeek;
            dayWidth = this.Width / 7;
            Rectangle rDay = new Rectangle();

            for (int i = 0; i < 7; i++)
            {
                string dayName = DateTimeFormatInfo.CurrentInfo.DayNames[iFirstDayOfWeek];
                iFirstDayOfWeek++;
                if (iFirstDayOfWeek == 7)
                    iFirstDayOfWeek = 0;

                rDay.X = 1 + i*dayWidth;
                rDay.Y = 1;
                rDay.Width = dayWidth - 2;
                rDay.Height = this.Height - 2;
                
                Color textColor = ForeColor;
                if (bdays[i])
                {
                    wControls.DrawBack(g, rDay, SystemColors.ScrollBar , BackColor, FillTypeEnum.GrandientTwoLines, FillDirection.TopToBottom, 50, 0);
                }
                // The cursor cell is highlighted only while the control has focus.
                if (i == m_pos && Focused)
                {
                    rDay.X += 2;
                    rDay.Y += 2;
                    rDay.Width -= 4;
                    rDay.Height -= 4;
                    wControls.DrawBack(g, rDay.X + 1, rDay.Y + 1, rDay.Width - 2, rDay.Height - 2, SystemColors.Highlight, BackColor, FillTypeEnum.GrandientTwoLines, FillDirection.TopToBottom);
                    
                    textColor = BackColor;
                }
                // Each cell shows the first two characters of the localized day name.
                g.DrawString(dayName.Substring(0, 2), rDay, Font, textColor, StringAlignment.Center, StringAlignment.Center, 0, 0);
            }
        }

        #endregion

        public override string Text
        {
            get
            {
                string s = "";
                for (int i = 0; i < this.bdays.Length; i++)
                {
                    // Each flag becomes '1' or '0'. In a Monday-first culture, with Monday and
                    // Friday chosen, the result is "1000100".
                    s = s + Convert.ToString(Convert.ToInt32(this.bdays[i]));
                }
                return s;
            }
            set
            {
                // Strings of any other length are ignored. Within a 7-character string, any
                // character other than '1' clears that day.
                if (value.Length == 7)
                {
                    for (int i = 0; i < this.bdays.Length; i++)
                    {
                        this.bdays[i] = (value[i] == '1');
                    }
                    Invalidate();
                }
            }
        }
    }
}
