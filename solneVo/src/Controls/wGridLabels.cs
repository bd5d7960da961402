/*
 * Draws a column of gradient label rows, one per comma-separated piece of Text, beside the child
 * controls that wStackPanel lays out. Rows and controls share one pitch, ItemSize plus
 * VerticalSpace starting at VerticalSpace, so each label sits level with the control of the same
 * tab order. On resize the left margin grows to fit the widest label, up to 40% of the width, and
 * the height grows to fit every row.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

namespace solneVo.Controls
{
    /// <summary>
    /// Represents stack panel with labels.
    /// </summary>
    [DesignTimeVisible(true)]
    public class wGridLabels : wStackPanel
    {
        public wGridLabels()
        {
            this.Stretch = true;
            this.Orientation = OrientationEnum.Vertical;
            this.Alignment = StringAlignment.Near;
            this.Border.Mode = solneVo.Drawing.BorderMode.None;
            this.Font.Dispose();
            this.Font = new Font(FontFamily.GenericSansSerif, 10, FontStyle.Bold);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (faceStyleInterface != null)
            { faceStyleInterface.Dispose(); faceStyleInterface = null; }
        }
        #region VirtualPropsSetting
        /// <summary>
        /// Always <see cref="OrientationEnum.Vertical"/>.
        /// </summary>
        public override OrientationEnum Orientation
        {
            get { return OrientationEnum.Vertical; }
        }

        /// <summary>
        /// Gets or sets lines text. Each line must be seperated with ",". Example: "line 1, line 2 \r\n, line 3".
        /// </summary>
        public override string Text
        {
            get
            {
                return base.Text;
            }
            // Pieces are not trimmed, so "Name, Age" gives "Name" and " Age", spaces included.
            // Height grows to fit but never shrinks.
            set
            {
                base.Text = value;
                string[] lines = this.Text.Split(',');
                RecalculateHeight(lines);
            }
        }

        ///<summary>
        /// Gets or sets grid item size.
        ///</summary>
        public override int ItemSize
        {
            // Always a DPI-scaled 30, and the setter ignores its value. As a result the size
            // wStackPanel computes and its DefaultSize cap have no effect, and every row and
            // control gets this height.
            get
            {
                return solneVo.Drawing.GDI.GetDpiY(30);
            }
            set
            {
                base.ItemSize = solneVo.Drawing.GDI.GetDpiY(30);
            }
        }
        #endregion

        #region Overrided methods
        /// <summary>
        /// Margin only grows, to the widest label plus a DPI-scaled 8 pixels, and is then capped at
        /// 40% of Width; with Width 200, a 120-pixel label gets Margin 80. The base layout then
        /// places the controls right of this margin.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            string[] lines = this.Text.Split(',');

            var g = this.CreateGraphics();
            try
            {
                foreach (string line in lines)
                {
                    int size = Convert.ToInt32(g.MeasureString(line, this.Font).Width);

                    int spaceAtRight = solneVo.Drawing.GraphicsEx.GetDpiX(g, 8);

                    if (size > 0 && Margin < size + spaceAtRight)
                        Margin = size + spaceAtRight;
                }
            }
            finally { if (g != null) g.Dispose(); }
            if (Margin > Convert.ToInt32(Width * 0.4))
                Margin = Convert.ToInt32(Width * 0.4);
            RecalculateHeight(lines);
            base.OnResize(e);
        }

        /// <summary>
        /// With ItemSize 30 and VerticalSpace 2, three rows need 96, so a control 90 high becomes
        /// 98.
        /// </summary>
        private void RecalculateHeight(string[] lines)
        {
            int itemHeight = ItemSize + VerticalSpace;
            if (lines.Length * itemHeight > Height)
                Height = lines.Length * itemHeight + VerticalSpace;
        }

        /// <summary>
        /// Row i is drawn across the full width at VerticalSpace + i·(ItemSize + VerticalSpace),
        /// which matches the top of the child control of the same order.
        /// </summary>
        protected override void DrawBackFace(Graphics g)
        {
            try
            {
                string[] lines = this.Text.Split(',');
                Rectangle rect = this.ClientRectangle;
                rect.X = 0;
                rect.Y = VerticalSpace;
                Color c1 = solneVo.Drawing.ColorTranslator.ControlFaceColor, c2 =
                    BackColor;

                g.Clear(Parent.BackColor);
                rect.Height = ItemSize + VerticalSpace;
                for (var i = 0; i < lines.Length; i++)
                {
                    rect.Y = VerticalSpace + i * rect.Height;
                    solneVo.Drawing.GraphicsEx.FillRectangle(g,
                        rect,
                        solneVo.Drawing.FillTypeEnum.GradientLabel,
                        solneVo.Drawing.FillDirection.TopToBottom, c1, c2, false);

                    solneVo.Drawing.GraphicsEx.DrawString(g, lines[i], rect,
                        this.Font, BackColor, StringAlignment.Near,
                        StringAlignment.Center, VerticalSpace, 0);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion
    }
}
