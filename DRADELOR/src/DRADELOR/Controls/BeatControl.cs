using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using solneVo.Controls;
using solneVo.Drawing;
using ColorTranslator = solneVo.Drawing.ColorTranslator;

namespace DRADELOR.Controls
{
  /// <summary>
  /// The beat grid: one row per track, one column per tick, the columns grouped by PatternLength.
  /// A set tick is a filled cell; a muted track's cells are drawn faded. While Editable, a cursor
  /// moves with the arrow keys or a tap, and Enter or a tap toggles the cell under it.
  /// </summary>
  public class BeatControl : wControl
  {
    List<Track> tracks;
    int patternLength;
    bool showSoundName;
    bool editable;
    int cursorTrack;
    int cursorTick;
    bool tapOnCell;
    Font nameFont;

    /// <summary>
    /// Raised before the cell under the cursor is toggled: Index is the tick in the current track,
    /// State the new value. Setting Cancel keeps the cell.
    /// </summary>
    public event ControlSelectEvent CellSelect;

    public BeatControl()
    {
      nameFont = new Font(FontFamily.GenericSansSerif, 7f, FontStyle.Regular);
    }

    protected override void Dispose(bool disposing)
    {
      base.Dispose(disposing);
      if (nameFont != null)
      {
        nameFont.Dispose();
        nameFont = null;
      }
    }

    /// <summary>
    /// The tracks shown, the same list the mixer plays.
    /// </summary>
    public List<Track> Tracks
    {
      get { return tracks; }
      set
      {
        tracks = value;
        if (cursorTrack >= Rows)
          cursorTrack = 0;
        if (cursorTick >= Columns)
          cursorTick = 0;
        Invalidate();
      }
    }

    /// <summary>
    /// Ticks per group of columns (the ticks of one beat); 0 draws no groups.
    /// </summary>
    public int PatternLength
    {
      get { return patternLength; }
      set { patternLength = value; Invalidate(); }
    }

    public bool ShowSoundName
    {
      get { return showSoundName; }
      set { showSoundName = value; Invalidate(); }
    }

    /// <summary>
    /// Shows the cursor and lets keys and taps toggle cells.
    /// </summary>
    public bool Editable
    {
      get { return editable; }
      set { editable = value; Invalidate(); }
    }

    public new Color ForeColor
    {
      get { return base.ForeColor; }
      set { base.ForeColor = value; Invalidate(); }
    }

    public new Color BackColor
    {
      get { return base.BackColor; }
      set { base.BackColor = value; Invalidate(); }
    }

    int Rows
    {
      get { return (tracks == null) ? 0 : tracks.Count; }
    }

    /// <summary>
    /// The longest pattern of the tracks.
    /// </summary>
    int Columns
    {
      get
      {
        int columns = 0;
        if (tracks != null)
          foreach (Track t in tracks)
            if (t.Pattern != null && t.Length > columns)
              columns = t.Length;
        return columns;
      }
    }

    /// <summary>
    /// Sets every tick of the track under the cursor off.
    /// </summary>
    public void ClearCurrentTrack()
    {
      if (cursorTrack < Rows)
        ClearTrack(tracks[cursorTrack]);
    }

    public void ClearAllTracks()
    {
      if (tracks != null)
        foreach (Track t in tracks)
          ClearTrack(t);
    }

    void ClearTrack(Track t)
    {
      if (t.Pattern != null)
        for (int i = 0; i < t.Length; i++)
          t[i] = false;
    }

    public void SetMute(bool mute)
    {
      if (tracks != null)
        foreach (Track t in tracks)
          t.Mute = mute;
    }

    /// <summary>
    /// The cell rectangles: cells are whole pixels, the grid is centred.
    /// </summary>
    Rectangle CellRect(int row, int column, int rows, int columns)
    {
      int w = Width / columns, h = Height / rows;
      int x0 = (Width - w * columns) / 2, y0 = (Height - h * rows) / 2;
      return new Rectangle(x0 + column * w, y0 + row * h, w, h);
    }

    protected override void DrawBackFace(Graphics g)
    {
      base.DrawBackFace(g);

      int rows = Rows, columns = Columns;
      if (rows == 0 || columns == 0)
        return;

      Color faded = Color.FromArgb((ForeColor.R + BackColor.R) / 2, (ForeColor.G + BackColor.G) / 2, (ForeColor.B + BackColor.B) / 2);
      using (Pen pen = new Pen(ForeColor))
      {
        for (int r = 0; r < rows; r++)
        {
          Track t = tracks[r];
          for (int c = 0; c < columns; c++)
          {
            Rectangle cell = CellRect(r, c, rows, columns);
            if (t[c])
              GraphicsEx.FillRectangle(g, cell.X + 1, cell.Y + 1, cell.Width - 2, cell.Height - 2, t.Mute ? faded : ForeColor);
            else
              g.DrawRectangle(pen, cell.X + 1, cell.Y + 1, cell.Width - 3, cell.Height - 3);
          }
        }

        // A line before each group of PatternLength ticks after the first.
        if (patternLength > 0)
          for (int c = patternLength; c < columns; c += patternLength)
          {
            Rectangle top = CellRect(0, c, rows, columns), bottom = CellRect(rows - 1, c, rows, columns);
            GraphicsEx.DrawLine(g, ForeColor, 1, top.X, top.Y, top.X, bottom.Bottom - 1);
          }
      }

      if (showSoundName)
        for (int r = 0; r < rows; r++)
        {
          Rectangle row = CellRect(r, 0, rows, columns);
          row.X += 2;
          row.Width = Width - row.X;
          Color textColor = tracks[r].Mute ? faded : ForeColor;
          // A halo in BackColor keeps the name readable over set and unset cells.
          foreach (Point d in new Point[] { new Point(-1, 0), new Point(1, 0), new Point(0, -1), new Point(0, 1) })
            GraphicsEx.DrawString(g, tracks[r].Name, new Rectangle(row.X + d.X, row.Y + d.Y, row.Width, row.Height), nameFont, BackColor, StringAlignment.Near, StringAlignment.Center, 0, 0);
          GraphicsEx.DrawString(g, tracks[r].Name, row, nameFont, textColor, StringAlignment.Near, StringAlignment.Center, 0, 0);
        }

      if (editable && cursorTrack < rows && cursorTick < columns)
      {
        Rectangle cell = CellRect(cursorTrack, cursorTick, rows, columns);
        using (Pen cursor = new Pen(Color.FromArgb(255 - BackColor.R, 255 - BackColor.G, 255 - BackColor.B), 2))
          g.DrawRectangle(cursor, cell.X + 1, cell.Y + 1, cell.Width - 2, cell.Height - 2);
      }
    }

    /// <summary>
    /// While Editable the arrow keys and Enter belong to the grid, not to focus travel.
    /// </summary>
    protected override bool IsInputKey(Keys keyData)
    {
      switch (keyData)
      {
        case Keys.Left:
        case Keys.Right:
        case Keys.Up:
        case Keys.Down:
        case Keys.Return:
          if (editable)
            return true;
          break;
      }
      return base.IsInputKey(keyData);
    }

    /// <summary>
    /// Left and Right wrap along the track; Up and Down move between tracks and, past the first or
    /// last track, leave the grid as in any wControl. Enter toggles the cell.
    /// </summary>
    protected override void OnKeyDown(KeyEventArgs e)
    {
      int rows = Rows, columns = Columns;
      if (editable && rows > 0 && columns > 0)
      {
        switch (e.KeyCode)
        {
          case Keys.Left:
            cursorTick = (cursorTick + columns - 1) % columns;
            e.Handled = true;
            break;
          case Keys.Right:
            cursorTick = (cursorTick + 1) % columns;
            e.Handled = true;
            break;
          case Keys.Up:
            if (cursorTrack > 0)
            {
              cursorTrack--;
              e.Handled = true;
            }
            break;
          case Keys.Down:
            if (cursorTrack < rows - 1)
            {
              cursorTrack++;
              e.Handled = true;
            }
            break;
          case Keys.Return:
            ToggleCell();
            e.Handled = true;
            break;
        }
      }

      if (e.Handled)
        Refresh();
      else
        base.OnKeyDown(e);
    }

    /// <summary>
    /// A tap moves the cursor to the tapped cell; the Click that follows toggles it.
    /// </summary>
    protected override void OnMouseDown(MouseEventArgs e)
    {
      base.OnMouseDown(e);
      tapOnCell = false;

      int rows = Rows, columns = Columns;
      if (editable && rows > 0 && columns > 0)
        for (int r = 0; r < rows && !tapOnCell; r++)
          for (int c = 0; c < columns && !tapOnCell; c++)
            if (CellRect(r, c, rows, columns).Contains(e.X, e.Y))
            {
              cursorTrack = r;
              cursorTick = c;
              tapOnCell = true;
            }
    }

    protected override void OnClick(EventArgs e)
    {
      base.OnClick(e);
      if (editable && tapOnCell)
      {
        tapOnCell = false;
        ToggleCell();
        Refresh();
      }
    }

    void ToggleCell()
    {
      Track t = tracks[cursorTrack];
      if (t.Pattern == null || cursorTick >= t.Length)
        return;

      SelectEventArgs args = new SelectEventArgs(cursorTick, !t[cursorTick]);
      if (CellSelect != null)
        CellSelect(this, args);
      if (!args.Cancel)
        t[cursorTick] = args.State;
    }
  }
}
