using System.Drawing;
using System.Windows.Forms;
using solneVo.Drawing;

namespace solneVo.Controls
{
    /// <summary>
    /// A row to draw; wBaseListBox reuses one instance for every row.
    /// </summary>
    public class DrawItemEventArgs
    {
        public Graphics Graphics { get; set; }

        public Rectangle Bounds { get; set; }

        public int Index { get; set; }

        public DrawItemState State { get; set; }

        public Font Font { get; set; }

        public Color BackColor { get; set; }

        public Color ForeColor { get; set; }

        /// <summary>
        /// The selection background: the highlight colour when the list has the focus, grey otherwise.
        /// </summary>
        public void DrawBackground(bool focused)
        {
            DrawBackground(focused ? SystemColors.Highlight : SystemColors.GrayText);
        }

        public void DrawBackground(Color color)
        {
            using (SolidBrush brush = new SolidBrush(color))
            {
                Graphics.FillRectangle(brush, Bounds);
            }
        }
    }

    public delegate void DrawItemEventHandler(object sender, DrawItemEventArgs e);
}
