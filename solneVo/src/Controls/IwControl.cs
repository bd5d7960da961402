/*
 * Collects the members that solneVo code needs from a parent control, so one type can hold either
 * a wControl or a wForm. Most of these members have the same shape as those of Control. Parent
 * returns IwControl rather than Control, so walking up from a child stays within this interface.
 * BufferImage and FocusableCount go beyond Control.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace solneVo.Controls
{
    /// <summary>
    /// What wControl and wForm share, so either can be the parent of a solneVo control.
    /// </summary>
    public interface IwControl
    {
        IntPtr Handle { get; }
        Rectangle Bounds { get; }
        Rectangle ClientRectangle { get; }
        bool Enabled { get; set; }
        Control TopLevelControl { get; }
        int Width { get; }
        int Height { get; }
        Control.ControlCollection Controls { get; }
        IwControl Parent { get; }
        Bitmap BufferImage { get; }
        int FocusableCount { get; }
        Font Font { get; }
        bool Focused { get; }
        bool AutoScroll { get; set; }
        Color BackColor { get; }

        void Invalidate();
        bool Focus();

        event EventHandler Resize;
        event KeyEventHandler KeyDown;
        event KeyPressEventHandler KeyPress;
        event KeyEventHandler KeyUp;
        event MouseEventHandler MouseDown;
        event MouseEventHandler MouseUp;
        event PaintEventHandler Paint;
    }
}
