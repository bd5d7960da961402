/*
 * Draws and runs a two-state switch on top of wTouchControl. The state lives in Value, and every
 * set repaints the control and raises CheckStateChanged. The Left and Right keys and presses near
 * either end are how the user changes it. DrawBackFace shifts a face rectangle sideways by
 * SpaceSize according to the state, fills it with a gradient, centres TextOn or TextOff in it and
 * draws grip lines near one edge.
 */
using System;

using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using solneVo.Drawing;

namespace solneVo.Controls
{
    /// <summary>
    /// Represents a Windows control that displays a switch.
    /// </summary>
    [DesignTimeVisible(true)]
    public class wSwitch : wTouchControl
    {
        /// <summary>
        /// Seven-point font in the control's own font family, created in InitializeComponent; this
        /// control owns it and releases it in Dispose.
        /// </summary>
        private Font smallFont;
        private bool switched = false;
        private EventHandler checkStateChangedEvents;

        private string textOn;
        private string textOff;

        //
        //CONSTRUCTORS & INIT
        //		
        /// <summary>
        /// Constructor
        /// </summary>
        public wSwitch()
        {
            // InitializeComponent sets Value to false first, which already repaints and raises
            // CheckStateChanged before any subscriber can exist. It also sets kdLeft and kdRight
            // in tfKeyOptions, the flags matching the two keys OnKeyDown acts on, and sets the
            // texts to "Yes" and "No".
            InitializeComponent();
        }

        /// <summary>
        /// initialize component
        /// </summary>
        private void InitializeComponent()
        {
            this.Value = false;
            
            tfKeyOptions.kdLeft = true;
            tfKeyOptions.kdRight = true;

            smallFont = new Font(this.Font.Name, 7, FontStyle.Regular);

            this.TextOn = "Yes";
            this.TextOff = "No";
        }

        /// <summary>
        /// Releases the resources used by the control.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            // The font is released after the base control, and the field is nulled so a second
            // Dispose call skips it.
            if (smallFont != null)
            {
                smallFont.Dispose();
                smallFont = null;
            }
        }
        
        //
        //PROTECTED
        //
        /// <summary>
        /// Drawing background face.
        /// </summary>
        protected override void DrawBackFace(Graphics g)
        {
            base.DrawBackFace(g);

            wControls.DrawRightRLButton(g, this);

            int spaceSize = this.SpaceSize;
            
            // Worked example with a 100x30 client area and SpaceSize 20: the face becomes 76 wide
            // and 26 high at y 2. Its x is 22 when on and 2 when off, so switching on slides the
            // face right by SpaceSize.
            Rectangle rt = new Rectangle(this.ClientRectangle.Left, this.ClientRectangle.Top, this.ClientRectangle.Width, this.ClientRectangle.Height);
            rt.Width -= spaceSize + 4;
            rt.Y += 2;
            rt.Height -= 4;
            rt.X += Value ? spaceSize + 2 : 2;

            // Grip position: 10 pixels inside the face's left edge when on (32 in the example), or
            // at the face width when off (76), so the grip marks sit near the opposite end from
            // the slide.
            int spaceX = Value ? rt.X + 10 : rt.Width;

            // Focus swaps the colours: the face uses ControlFaceColor and the text BackColor when
            // focused, otherwise the face uses BackColor and the text ForeColor.
            Color clr = this.Focused ? solneVo.Drawing.ColorTranslator.ControlFaceColor : BackColor;
            GraphicsEx.GradientTwoLines(g, rt, clr, FillDirection.TopToBottom);

            clr = this.Focused ? BackColor : ForeColor;
            string txt = Value ? TextOn : TextOff;
            GraphicsEx.DrawString(g, txt, rt, this.Font, clr, StringAlignment.Center, StringAlignment.Center, 0, 0);

            // The 3D border is drawn after the text, on the same rectangle, so it frames the face.
            GraphicsEx.DrawRectangle(g, BackColor, solneVo.Drawing.ColorTranslator.BorderColor, rt.X, rt.Y, rt.Width, rt.Height, BorderMode.Fixed3D, false);

            // Four one-pixel vertical lines, alternating BackColor and ForeColor, at 3, 4, 6 and 7
            // pixels left of spaceX. They run from y 7 down to 8 pixels above the bottom edge.
            GraphicsEx.DrawLine(g, BackColor, 1, spaceX - 3, 7, spaceX - 3, this.Height - 8);
            GraphicsEx.DrawLine(g, ForeColor, 1, spaceX - 4, 7, spaceX - 4, this.Height - 8);
            GraphicsEx.DrawLine(g, BackColor, 1, spaceX - 6, 7, spaceX - 6, this.Height - 8);
            GraphicsEx.DrawLine(g, ForeColor, 1, spaceX - 7, 7, spaceX - 7, this.Height - 8);

        }

        /// <summary>
        /// Raises the KeyDown event.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);

            // Left always turns the switch off and Right always on, even if it already is; each
            // still raises CheckStateChanged through the Value setter.
            if (e.KeyCode == Keys.Left)
            {
                this.Value = false;
            }
            if (e.KeyCode == Keys.Right)
            {
                this.Value = true;
            }
            // Repaints after every key, including keys that leave Value alone.
            this.Refresh();
        }

        /// <summary>
        /// Raises the MouseDown event.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);

            // A press closer than two button heights to the left edge turns an on switch off. A
            // press closer than that to the right edge turns an off switch on. Presses in between,
            // or at the end matching the current state, change nothing.
            if ((e.X < cBtnHeight * 2) && (Value == true))
            {
                this.Value = false;
            }
            if ((e.X > this.Width - cBtnHeight * 2) && (Value == false))
            {
                this.Value = true;
            }
        }


        //
        //PROPERTIES
        //
        /// <summary>
        /// Space size
        /// </summary>        
        public int SpaceSize
        {
            get
            {
                // Same value as cBtnHeight, which OnMouseDown also uses to size its hit zones.
                return cBtnHeight;
            }
        }

        /// <summary>
        /// Text when on. Default - "Yes".
        /// </summary>   
        public string TextOn
        {
            get { return this.textOn; }
            set { this.textOn = value; }
        }

        /// <summary>
        /// Text when oﬀ. Default - "No".
        /// </summary>                
        public string TextOff
        {
            get { return this.textOff; }
            set { this.textOff = value; }
        }

        /// <summary>
        /// The on-off state of the switch.
        /// </summary>
        public bool Value
        {
            get
            {
                return switched;
            }
            set
            {
                // There is no equality check, so assigning the current value still repaints and
                // raises CheckStateChanged.
                switched = value;
                this.Refresh();
                OnCheckStateChanged(new EventArgs());
            }
        }
        

        //
        //EVENTS
        //
        /// <summary>
        /// Occurs when the Value property value changes.
        /// </summary>                
        public event EventHandler CheckStateChanged
        {
            add
            {
                checkStateChangedEvents += value;
            }
            remove
            {
                checkStateChangedEvents -= value;
            }
        }

        /// <summary>
        /// Raises CheckStateChanged with this control as sender, and only when at least one handler
        /// is attached.
        /// </summary>
        protected virtual void OnCheckStateChanged(EventArgs e)
        {
            if (checkStateChangedEvents != null)
            {
                checkStateChangedEvents(this, e);
            }
        }
    }
}
