/*
 * A bordered strip split into Length equal cells, with one cell at Position filled and labeled
 * with its one-based number. Setting Position repaints at once, but changing Length only shows on
 * the next repaint.
 */
using System.Drawing;
using System.Windows.Forms;

using solneVo.Controls;
using solneVo.Drawing;
using solneVo;
using ColorTranslator = solneVo.Drawing.ColorTranslator;

namespace DRADELOR.Controls
{
  public delegate void ControlSelectEvent(object sender, SelectEventArgs e);

  public class BarControl : wControl
  {
    int position;
    public BarControl()
    {
      InitializeComponent();
    }
    void InitializeComponent()
    {
      position = 0;
      Length = 8;
      Border.Edge = true;
    }
    public int Position
    {
      get { return position; }
      set { position = value; Refresh(); }
    }
    int barLength;
    public int Length
    {
      get { return barLength; }
      set { barLength = value; }
    }
    protected override void DrawBackFace(Graphics g)
    {
      try
      {
        base.DrawBackFace(g);
        g.Clear(BackColor);
        // Integer division: width 100 with Length 8 gives 12-pixel cells, so the last 4 pixels are
        // never used. With Length 0 this throws, the empty catch swallows it, and only the cleared
        // background remains.
        int w = Width / Length;
        int x = w * position;
        string label = (position + 1).ToString();
        GraphicsEx.FillRectangle(g, new Rectangle(x + 2, 2, w - 2, Height - 4), FillTypeEnum.Glass, FillDirection.Top, ForeColor, ColorTranslator.ControlFaceColor, false);
        // The label uses BackColor so it stands out against the ForeColor fill.
        GraphicsEx.DrawString(
          g,
          label,
          new Rectangle(x, 0, w, Height),
          Font,
          BackColor,
          StringAlignment.Center, StringAlignment.Center,
          0, 0
        );
      }
      catch { }
    }

    ~BarControl()
    {
      Dispose(false);
    }

    protected override void Dispose(bool disposing)
    {
      base.Dispose(disposing);
    }
  }
}
