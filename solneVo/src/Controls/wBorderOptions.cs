/*
 * Holds the border settings a control uses to frame itself: a BorderMode, a colour and an edge
 * flag. The constructor defaults them to no border, the shared border colour and edge on.
 * DrawBorder passes these settings to GraphicsEx.DrawRectangle, covering the control's full width
 * and height.
 */
using solneVo.Drawing;
using System.Windows.Forms;
using System.Drawing;
using solneVo.Controls;

namespace solneVo.Controls
{
    public class wBorderOptions
    {
        private BorderMode mBorderMode;
        private Color mColor;
        private bool mEdge;

        public wBorderOptions()
        {
            this.Mode = BorderMode.None;
            this.Color = solneVo.Drawing.ColorTranslator.BorderColor;
            this.Edge = true;
        }

        public BorderMode Mode
        {
            get { return mBorderMode; }
            set { mBorderMode = value; }
        }

        public Color Color
        {
            get { return mColor; }
            set { mColor = value; }
        }

        public bool Edge
        {
            get { return mEdge; }
            set { mEdge = value; }
        }

        public void DrawBorder(Graphics g, IwControl ctrl)
        {
            // With no parent buffer, the rectangle is drawn with the control's BackColor.
            // Otherwise the control's left and top offset inside its parent are passed in place of
            // the back colour.
            if (ctrl.Parent.BufferImage == null)
            {
                GraphicsEx.DrawRectangle(g, ctrl.BackColor, this.Color, 0, 0, ctrl.Width, ctrl.Height, this.Mode, this.Edge); 
            }
            else
            {
                GraphicsEx.DrawRectangle(g, ctrl.Bounds.Left, ctrl.Bounds.Top, this.Color, 0, 0, ctrl.Width, ctrl.Height, this.Mode, this.Edge); 
               
            }
        }
    }
}
