/*
 * A slider over wValueControl's integer value, laid out horizontally or vertically. DrawBackFace
 * paints a background gradient and a three-line groove. It then places a thumb whose offset is
 * proportional to Value/MaxValue, with 0 at the left or at the bottom. The value can be printed on
 * the thumb. A mouse press, or a move with the left button down, maps the pointer position back to
 * Value and raises ValueChanged.
 */
using System;
using System.Drawing;
using solneVo.Drawing;
using System.Windows.Forms;
using ColorTranslator = solneVo.Drawing.ColorTranslator;

namespace solneVo.Controls
{
    public class wSlider : wValueControl
    {
        private Color cGradientColor;
        private OrientationEnum orientation;
        private SliderShowValueEnum showValue;

        public wSlider()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Defaults: a horizontal slider showing its value only while focused.
        /// </summary>
        private void InitializeComponent()
        {
            GradientColor = SystemColors.ScrollBar;
            Orientation = OrientationEnum.Horizontal;
            ShowValue = SliderShowValueEnum.OnlyFocused;
        }

        protected override void DrawBackFace(Graphics g)
        {
            base.DrawBackFace(g);
            FillDirection fillDirection = Orientation == OrientationEnum.Horizontal ? FillDirection.LeftToRight : FillDirection.TopToBottom;
            // The background gradient runs along the slider axis from BackColor to the control
            // face colour, inset by one pixel.
            GraphicsEx.FillRectangle(g, new Rectangle(1, 1, this.Width - 2, this.Height - 2), FillTypeEnum.Gradient, fillDirection, BackColor, ColorTranslator.ControlFaceColor, false);
            // computing
            int tWidth = Orientation == OrientationEnum.Horizontal ? this.Width : this.Height;
            Rectangle rt = this.ClientRectangle;
            // Thumb offset along the axis. For example, length 110, cBtnHeight 10, MaxValue 100
            // and Value 50 give (100/100)*50 = 50. MinValue plays no part.
            tWidth = Convert.ToInt32((double)(tWidth - cBtnHeight) / (double)MaxValue * Value);
            if (Orientation == OrientationEnum.Horizontal)
            {
                if (ShowValue == SliderShowValueEnum.Alway || (ShowValue == SliderShowValueEnum.OnlyFocused && Focused))
                {
                    // When the value is shown, the thumb width starts from the caption width plus
                    // GDI.GetDpiX(6).
                    rt.Width = Convert.ToInt32(g.MeasureString(Value.ToString(), this.Font).Width + GDI.GetDpiX(6));
                }
                rt.Width = (rt.Width < cBtnHeight) ? cBtnHeight : rt.Height;
                rt.Y += 2;
                rt.Height -= 4;
                rt.X += tWidth;
            }
            else
            {
                rt.Height = cBtnHeight;
                rt.X += 2;
                rt.Width -= 4;
                // Vertical values grow upward. With height 110 and cBtnHeight 10, Value 0 puts the
                // thumb at Y 100 and Value MaxValue at Y 0.
                rt.Y += this.Height - tWidth - cBtnHeight;
            }
            int half = Orientation == OrientationEnum.Horizontal ? this.Height / 2 : this.Width / 2;
            // line
            if (Orientation == OrientationEnum.Horizontal)
            {
                // Three adjacent lines on the control's midline form the groove, a Silver centre
                // line between two WhiteSmoke ones.
                GraphicsEx.DrawLine(g, Color.WhiteSmoke, 1, 1, half - 1, this.Width - 2, half - 1);
                GraphicsEx.DrawLine(g, Color.Silver, 1, 1, half, this.Width - 2, half);
                GraphicsEx.DrawLine(g, Color.WhiteSmoke, 1, 1, half + 1, this.Width - 2, half + 1);
            }
            else
            {
                GraphicsEx.DrawLine(g, Color.WhiteSmoke, 1, half - 1, 1, half - 1, this.Height - 2);
                GraphicsEx.DrawLine(g, Color.Silver, 1, half, 1, half, this.Height - 2);
                GraphicsEx.DrawLine(g, Color.WhiteSmoke, 1, half + 1, 1, half + 1, this.Height - 2);
            }
            // draw
            Color thumbColor = this.Focused ? ColorTranslator.BrightColor(GradientColor, -70) : GradientColor;
            // A focused thumb uses GradientColor passed through BrightColor with -70.
            GraphicsEx.GradientTwoLines(g, rt, thumbColor, FillDirection.TopToBottom);
            // caption
            if (ShowValue == SliderShowValueEnum.Alway || (Focused && ShowValue == SliderShowValueEnum.OnlyFocused))
            {
                // The caption is centred on the thumb, in BackColor when focused and in ForeColor
                // otherwise.
                GraphicsEx.DrawString(g, Value.ToString(), rt, this.Font, Focused ? BackColor : ForeColor, StringAlignment.Center, StringAlignment.Center, 0, 0);
            }
            // border
            GraphicsEx.DrawRectangle(g, BackColor, ColorTranslator.BrightColor(thumbColor, -70), rt.X, rt.Y, rt.Width, rt.Height, BorderMode.Fixed3D, true);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            Focus();
            // A press focuses the control and moves the thumb at once.
            if (e != null) SetValueByMouse(e);
        }

        private void SetValueByMouse(MouseEventArgs e)
        {
            int tPos = (Orientation == OrientationEnum.Horizontal) ? e.X : e.Y;
            // Maps the pointer to a value. For example, width 110 and cBtnHeight 10 give 105; with
            // MaxValue 100, X 52 gives 100/105*52 ≈ 49.5, which Convert.ToInt32 rounds to 50.
            int pWidth = ((Orientation == OrientationEnum.Horizontal) ? this.Width : this.Height) - cBtnHeight / 2;
            Value = Convert.ToInt32(Convert.ToDouble(MaxValue) / pWidth * tPos);
            // Vertical sliders invert the result so the top is MaxValue. The first assignment has
            // already clamped it to MinValue..MaxValue.
            if (Orientation == OrientationEnum.Vertical) Value = MaxValue - Value;
            Refresh();
            // ValueChanged is raised on every press and every left-button move, even when the
            // value did not change.
            OnValueChanged();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (e != null && e.Button == MouseButtons.Left) SetValueByMouse(e);
        }

        #region Public Properties

        public Color GradientColor
        {
            get
            {
                return cGradientColor;
            }
            set
            {
                cGradientColor = value;
            }
        }

        public OrientationEnum Orientation
        {
            get
            {
                return orientation;
            }
            set
            {
                orientation = value;
            }
        }

        public SliderShowValueEnum ShowValue
        {
            get
            {
                return showValue;
            }
            set
            {
                showValue = value;
            }
        }

        #endregion
    }
}
