/*
 * Push buttons drawn by the library's own controls. wButton keeps a pressed flag that Return/Space
 * and the left mouse button set; the flag drives both the reversed face drawing and whether Click
 * is raised, and mouse moves across the button edge toggle it. wButtonImgGrd adds a gradient-image
 * face style that it owns and disposes. wButtonKey reuses the click path to start a capture mode,
 * in which the next key pressed becomes its stored key and is shown as its text, unless that key
 * is excluded.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using solneVo.Drawing;
using solneVo;

namespace solneVo.Controls
{
    #region Move/Drag/press buttons
    [DesignTimeVisible(true)]
    public class wButton : wLControl
    {
        /// <summary>
        /// Set by a Return or Space key-down and cleared by any other key-down, so OnKeyUp raises
        /// Click only when the same press began on this button with no other key in between.
        /// </summary>
        private bool bGotKeyDown = false;
        /// <summary>
        /// True while the button is shown pushed in; DrawBackFace reads it for the reversed face
        /// and OnClick reads it to decide whether Click is raised.
        /// </summary>
        private bool pressed = false;
        /// <summary>
        /// Client coordinates of the previous mouse move, compared in OnMouseMove to detect when
        /// the cursor crosses the button edge.
        /// </summary>
        private Point lastCursorCoordinates;

        public wButton()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            SuspendLayout();

            TabStop = true;
            TextAlignment = StringAlignment.Center;
            LineAlignment = StringAlignment.Center;
            this.Font = new Font(this.Font.Name, this.Font.Size, FontStyle.Bold);

            ResumeLayout(false);
        }
        /// <summary>
        /// Zeroes the base difXY field on each read and returns it, so the offset is (0, 0); with
        /// difXY at zero, the focus rectangle on a button 80 wide runs from x -2 to 81.
        /// </summary>
        protected override Point DifXY
        {
            get
            {
                difXY.X = 0;
                difXY.Y = 0;
                return difXY;
            }
        }
        #region drawings
        /// <summary>
        /// The face style is told to draw reversed while pressed, before the base paints the face.
        /// </summary>
        protected override void DrawBackFace(Graphics g)
        {
            if (this.FaceStyleInterface != null)
            {
                FaceStyleInterface.Reverse = this.pressed;
            }

            base.DrawBackFace(g);

            // Focus is marked with a dashed dim-gray rectangle drawn after the face, so it stays
            // on top.
            if (this.Focused)
            {
                this.mPen.Color = Color.DimGray;
                this.mPen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;

                g.DrawRectangle(mPen, difXY.X - 2, difXY.Y - 2, this.Width - difXY.X * 2 + 3, this.Height - difXY.Y * 2 + 3);
            }
        }
        #endregion

        #region Events
        /// <summary>
        /// Return and Space are consumed here: they push the button in and return without calling
        /// the base, so KeyDown handlers never see them.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            this.bGotKeyDown = true;
            {
                Keys key = e.KeyCode;
                if (key == Keys.Return || key == Keys.Space)
                {
                    pressed = true;
                    this.Invalidate();
                    return;
                }
            }
            // Any other key cancels a pending Return/Space press, so its key-up will not click.
            this.bGotKeyDown = false;
            base.OnKeyDown(e);
        }
        protected override void OnKeyUp(KeyEventArgs e)
        {
            {
                Keys key = e.KeyCode;
                if (key == Keys.Return || key == Keys.Space)
                {
                    // Click is raised only when the matching key-down was seen; OnClick still
                    // requires pressed, which that key-down set.
                    if (this.bGotKeyDown == true)
                    {
                        this.OnClick(EventArgs.Empty);
                        this.bGotKeyDown = false;
                    }
                    // The key-up is consumed like the key-down, and the button pops back out.
                    pressed = false;
                    this.Invalidate();
                    return;
                }
            }
            base.OnKeyUp(e);
        }
        
        protected override void OnMouseMove(MouseEventArgs e)
        {
            Point cursor_pos = new Point(e.X, e.Y);

            Rectangle display_rect = this.ClientRectangle;

            // Pressed changes only when the cursor crosses the client edge compared with the last
            // move: leaving releases the button and coming back in pushes it again, whatever mouse
            // buttons are held.
            if (display_rect.Contains(cursor_pos) != this.ClientRectangle.Contains(this.lastCursorCoordinates))
            {
                this.pressed = this.ClientRectangle.Contains(cursor_pos) ? true : false;
                this.Invalidate();
            }
            
            this.lastCursorCoordinates = cursor_pos;
            base.OnMouseMove(e);
        }
        /// <summary>
        /// Only the left button pushes the button in; Refresh repaints at once instead of waiting
        /// for the next paint.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.Button == MouseButtons.Left)
            {
                pressed = true;
                this.Refresh();
            }
        }
        /// <summary>
        /// Any mouse button release pops the button out and repaints it before MouseUp handlers
        /// run.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            pressed = false;
            this.Refresh();

            base.OnMouseUp(e);
        }
        /// <summary>
        /// Mono raises Click for a tap lifted off the button as well; such a tap left the button
        /// released (OnMouseMove), and raises none, as on Windows.
        /// </summary>
        protected override void OnClick(EventArgs e)
        {
            if (pressed)
                base.OnClick(e);
        }
        #endregion
    }

    #endregion

    #region wButtonImgGrd
    /// <summary>
    /// Uses a Fixed3D border without edge and a gradient-image face style held in
    /// faceStyleInterface, which this class disposes.
    /// </summary>
    public class wButtonImgGrd : wButton
    {
        public wButtonImgGrd()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.Border.Edge = false;
            this.Border.Mode = BorderMode.Fixed3D; 
            fsGrdImage face = new fsGrdImage();
            this.faceStyleInterface = face;
        }
        /// <summary>
        /// The face style is disposed after the base, and the field is cleared so a second Dispose
        /// call skips it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (this.faceStyleInterface != null)
            {
                this.faceStyleInterface.Dispose();
                this.faceStyleInterface = null;
            }
        }
        /// <summary>
        /// Returns the stored face style as fsGrdImage; the cast throws InvalidCastException if
        /// another type was stored.
        /// </summary>
        public fsGrdImage FaceStyleInterface
        {
            get { return (fsGrdImage)this.faceStyleInterface; }
        }
    }
    #endregion

    #region wButtonKey
    /// <summary>
    /// Records one hardware key: a click enters capture mode, and the next key-down ends capture
    /// and becomes hwKey unless it is in ExceptKeys.
    /// </summary>
    public class wButtonKey : wButtonImgGrd
    {
        /// <summary>
        /// Capture flag, separate from wButton's private pressed; true between a click and the next
        /// key-down.
        /// </summary>
        private bool pressed = false;
        private Keys _hwKey;
        private List<Keys> _except;

        public wButtonKey()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.hwKey = Keys.Return;
            ExceptKeys = (new List<Keys>() 
            { 
                Keys.Left, 
                Keys.Up, 
                Keys.Right, 
                Keys.Down, 
                Keys.Space, 
                Keys.Return, 
                Keys.Escape, 
                Keys.Back 
            });
        }

        public Keys hwKey
        {
            get { return _hwKey; }
            set { _hwKey = value; }
        }
        /// <summary>
        /// Keys that end capture without being stored: the arrows, Space, Return, Escape and Back.
        /// The list itself is returned, so callers can add or remove keys; only replacing the list
        /// is private.
        /// </summary>
        public List<Keys> ExceptKeys
        {
            get { return _except; }
            private set { _except = value; }
        }

        /// <summary>
        /// The drawn text comes from state rather than a stored string: "&lt;press key&gt;" while
        /// capturing, otherwise the key name, so Keys.F5 shows "F5".
        /// </summary>
        public override string Text
        {
            get 
            {
                if (this.pressed)
                {
                    return "<press key>";
                }
                return this.hwKey.ToString(); 
            }
        }
        /// <summary>
        /// Replaces Click with entering capture. The base is not called, so Click handlers are not
        /// raised, and a click during capture changes nothing.
        /// </summary>
        protected override void OnClick(EventArgs e)
        {
            if (!this.pressed)
            {
                this.pressed = true;
                this.Refresh();
            }
        }
        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Return or Space that ends capture is kept from the button, whose key-up would click
            // and so start capture again.
            if (!this.pressed || (e.KeyCode != Keys.Return && e.KeyCode != Keys.Space))
                base.OnKeyDown(e);
            // Any key-down while capturing ends capture; an excepted key leaves hwKey as it was
            // and is not marked handled.
            if (this.pressed)
            {
                this.pressed = false;
                if (this.ExceptKeys.IndexOf(e.KeyCode) == -1)
                {
                    e.Handled = true;
                    this.hwKey = e.KeyCode;
                    this.Refresh();
                }
            }
        }
    }
    #endregion
}
