/*
 * Static helpers that solneVo controls call while painting. They draw background fills by fill
 * type, a highlighted text selection and a pair of arrow buttons at both ends of a control, and
 * they answer focus and key questions. The DrawBack overloads all lead to the last one, and each
 * fills in a default on the way: a rectangle from coordinates or from the control, a colour from
 * focus, centre 50 and centre height 20. The last overload then picks the GraphicsEx routine by
 * fill type. Because Brush and ArrowPoints are shared, two painting calls must not run at the same
 * time.
 */
using System;
using System.Windows.Forms;
using solneVo.Drawing;
using System.Drawing;
using ColorTranslator = solneVo.Drawing.ColorTranslator;

namespace solneVo.Controls
{
    /// <summary>
    /// Static drawing helpers. Brush and ArrowPoints are shared and overwritten on every call.
    /// </summary>
    public class wControls
    {
        /// <summary>
        /// Effects and ClassicMenu are only stored and returned in this class.
        /// </summary>
        private static bool _Effects;
        private static readonly SolidBrush Brush;
        private static bool _ClassicMenu;

        /// <summary>
        /// DropArrowSize is public and writable, so changing it resizes the arrows of every control
        /// drawn afterwards.
        /// </summary>
        public static System.Drawing.Size DropArrowSize;
        private static readonly Point[] ArrowPoints;

        static wControls()
        {
            Brush = new SolidBrush(Color.White);
            // 10 logical pixels, scaled to the device DPI.
            DropArrowSize = new Size(GDI.GetDpiX(10), GDI.GetDpiY(10));
            ArrowPoints = new Point[3];
            _Effects = true;
            _ClassicMenu = false;
        }

        /// <summary>
        /// Right-angled triangle in the top-right corner, inset 3 px. Point 0 is the right angle.
        /// </summary>
        private static void CalculateArrowRight(Rectangle ctrl)
        {
            // Example: if the inset scales to 3 and the arrow to 10, a control 100 wide gets the
            // points (97,3), (87,3) and (97,13).
            ArrowPoints[0].X = ctrl.Width - GDI.GetDpiX(3);
            ArrowPoints[0].Y = GDI.GetDpiY(3);
            ArrowPoints[1].X = ArrowPoints[0].X - DropArrowSize.Width;
            ArrowPoints[1].Y = ArrowPoints[0].Y;
            ArrowPoints[2].X = ArrowPoints[0].X;
            ArrowPoints[2].Y = ArrowPoints[0].Y + DropArrowSize.Height;
        }

        /// <summary>
        /// Mirror of the right arrow: bottom-left corner, inset 3 px.
        /// </summary>
        private static void CalculateArrowLeft(Rectangle ctrl)
        {
            // Example: with the same sizes, a control 32 high gets the points (3,29), (13,29) and
            // (3,19).
            ArrowPoints[0].X = GDI.GetDpiX(3);
            ArrowPoints[0].Y = ctrl.Height - GDI.GetDpiY(3);
            ArrowPoints[1].X = ArrowPoints[0].X + DropArrowSize.Width;
            ArrowPoints[1].Y = ArrowPoints[0].Y;
            ArrowPoints[2].X = ArrowPoints[0].X;
            ArrowPoints[2].Y = ArrowPoints[0].Y - DropArrowSize.Height;
        }

        private static void DrawArrow(System.Drawing.Graphics g, bool focused, System.Drawing.Color backColor)
        {
            Brush.Color = focused ? ColorTranslator.ControlFaceColor : backColor;
            // This fills whatever points the last Calculate call left, so a Calculate call must
            // come right before it.
            g.FillPolygon(Brush, ArrowPoints);
        }

        public static bool Effects
        {
            get
            {
                return _Effects;
            }
            set
            {
                _Effects = value;
            }
        }

        public static bool ClassicMenu
        {
            get
            {
                return _ClassicMenu;
            }
            set
            {
                _ClassicMenu = value;
            }
        }

        public static bool IsNumericKey(Keys keyCode)
        {
            // Counts both top-row and keypad digits. Other keys, such as the keypad decimal point,
            // return false.
            return ((keyCode >= Keys.D0 && keyCode <= Keys.D9) || (keyCode >= Keys.NumPad0 && keyCode <= Keys.NumPad9));
        }

        /// <summary>
        /// A control with children counts as focused only through a focused descendant. Leaves
        /// report their own Focused.
        /// </summary>
        public static bool IsFocusedChild(Control ctrl)
        {
            // The search is depth-first and stops at the first focused leaf. A container's own
            // Focused is never read.
            bool focused = false;
            if (ctrl.Controls.Count > 0)
            {
                for (int i = 0; i < ctrl.Controls.Count; i++)
                {
                    if (IsFocusedChild(ctrl.Controls[i]))
                    {
                        focused = true;
                        break;
                    }
                }
            }
            else
            {
                focused = ctrl.Focused;
            }
            return focused;
        }

        public static void DrawSelection(Control ctrl, Graphics g, string text, int pos, int length, int difX)
        {
            // pos + length must lie within text, otherwise Substring throws.
            string s = text.Substring(pos, length);
            SizeF pLength = g.MeasureString(s, ctrl.Font);
            // xItem is the width of the text before pos, so the highlight starts under the first
            // selected character.
            int xItem = (int)g.MeasureString(text.Substring(0, pos), ctrl.Font).Width;
            // Centres the text vertically. Example: a control 32 high with text 20 high gives a
            // top of 6.
            int yItem = (int)((ctrl.Height - pLength.Height) / 2f);
            // Padding is 10% of the text height. Example: a height of 20 gives 2 px on each side.
            int tBorder = Convert.ToInt32(pLength.Height * 0.1);
            // draw back
            DrawBack(g, xItem + difX - tBorder, 2, (int)pLength.Width + 2 * tBorder, ctrl.Height - 4, ColorTranslator.BrightColor(ctrl.BackColor, -40), ctrl.ForeColor, FillTypeEnum.GradientLabel, FillDirection.TopToBottom);
            //draw text
            Brush.Color = ctrl.BackColor;
            // The text is drawn in BackColor on a fill built from ForeColor and a darkened
            // BackColor, so the selection appears inverted.
            g.DrawString(s, ctrl.Font, Brush, xItem + difX, yItem);
        }

        public static void DrawBack(Graphics g, int x, int y, int width, int height, Color color, Color backColor, FillTypeEnum gradientType, FillDirection fillDirection)
        {
            // Only width and height set the size here. Negative values are passed on unchanged.
            Rectangle rect = new Rectangle();
            rect.X = x;
            rect.Y = y;
            rect.Width = width;
            rect.Height = height;
            // 20 is the default centre height.
            DrawBack(g, rect, color, backColor, gradientType, fillDirection, 20);
        }

        public static void DrawBack(Graphics g, Control ctrl, FillTypeEnum gradientType, FillDirection fillDirection, byte pCenterHeight)
        {
            // Focused controls get their BackColor darkened by 30. All others get the system
            // ScrollBar colour.
            Color color = IsFocusedChild(ctrl) ? ColorTranslator.BrightColor(ctrl.BackColor, -30) : SystemColors.ScrollBar;
            DrawBack(g, ctrl.ClientRectangle, color, ctrl.BackColor, gradientType, fillDirection, pCenterHeight);
        }

        public static void DrawBack(Graphics g, Rectangle rect, Color color, Color backColor, FillTypeEnum gradientType, FillDirection fillDirection, byte pCenterHeight)
        {
            // 50 is the default centre position.
            DrawBack(g, rect, color, backColor, gradientType, fillDirection, 50, pCenterHeight);
        }

        /// <summary>
        /// pCenter and pCenterHeight affect only the wheel gradient.
        /// </summary>
        public static void DrawBack(Graphics g, Rectangle rect, Color color, Color backColor, FillTypeEnum gradientType, FillDirection fillDirection, byte pCenter, byte pCenterHeight)
        {
            // Types other than these three draw nothing.
            if (gradientType == FillTypeEnum.GrandientTwoLines)
            {
                GraphicsEx.GradientTwoLines(g, rect, color, fillDirection);
            }
            if (gradientType == FillTypeEnum.GradientWheel)
            {
                GraphicsEx.GradientWheel(g, rect, backColor, color, fillDirection, pCenter, pCenterHeight);
            }
            else if (gradientType == FillTypeEnum.GradientLabel)
            {
                // The label fill takes backColor first and color second, which is the reverse of
                // the wheel's order.
                GraphicsEx.FillRectangle(g, rect, gradientType, fillDirection, backColor, color, true);
            }
        }

        public static void DrawRightRLButton(Graphics g, wControl ctrl)
        {
            // The buttons are cBtnHeight wide, taken from the control.
            DrawArrows(g, ctrl.ClientRectangle, ctrl.Focused, ctrl.BackColor, ColorTranslator.ControlFaceColor, ctrl.cBtnHeight);
        }

        public static void DrawArrows(Graphics g, Rectangle rt, bool focused, Color backColor, Color color, int cBtnHeight)
        {
            // draw button
            int x = rt.Width - cBtnHeight;
            // The gradient colours swap when focused, so the buttons look pressed.
            Color down = focused ? backColor : color;
            Color up = focused ? color : backColor;
            // Right button. Example: a width of 100 and cBtnHeight of 24 fill x from 76 to 98 and
            // y from 2 to the height minus 2.
            solneVo.Drawing.GraphicsEx.GradientFill(g, x, 2, x + cBtnHeight - 2, 2 + rt.Height - 4, down, up, FillDirection.TopToBottom);
            // Left button, cBtnHeight wide, starting 2 px in from the left edge.
            solneVo.Drawing.GraphicsEx.GradientFill(g, 2, 2, 2 + cBtnHeight - 2, 2 + rt.Height - 4, up, down, FillDirection.TopToBottom);
            // calc
            CalculateArrowRight(rt);
            DrawArrow(g, focused, backColor);
            CalculateArrowLeft(rt);
            // Each DrawArrow follows its own Calculate call, because both arrows share
            // ArrowPoints.
            DrawArrow(g, focused, backColor);
        }
    }
}
