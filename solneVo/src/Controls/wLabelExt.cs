using System;
using System.Windows.Forms;
using System.Drawing;

namespace solneVo.Controls
{
    /// <summary>
    /// Label whose text can scroll on a timer, be dragged with the pointer, and be sped up or
    /// toggled with keys.
    /// </summary>
    public class wLabelExt : wLabelGrd
    {
        public wLabelExt()
        {
            InitializeComponent();
        }
        ~wLabelExt()
        {
            this.Dispose(false);
        }
        protected override void Dispose(bool disposing)
        {
            // The timer is stopped before it is disposed so no tick fires on a disposed control.
            if (disposing)
            {
                StopScroll();
                lbTimer.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.lbTimer =
                new System.Windows.Forms.Timer()
                    {
                        Enabled = false,
                        Interval = 50
                    };
            this.lbTimer.Tick += lbTimer_Tick;
        }
        #region Lb Events
        /// <summary>
        /// With the default 50 ms and a step of 1, the text moves about 20 pixels per second.
        /// </summary>
        private void lbTimer_Tick(object sender, EventArgs e)
        {
            LineXOffset -= scroolStep;
        }
        protected override void DrawBackFace(Graphics g)
        {
            // The base lays the text out in the label, where a text wider than the label wraps
            // (a marquee of broken lines): it draws the face without it, and the text is laid out
            // here as one line, as wide as textWidth, moved by LineXOffset. The border stays on top.
            string line = text;
            text = null;
            base.DrawBackFace(g);
            text = line;
            if (text != null)
                solneVo.Drawing.GraphicsEx.DrawString(g, text, new Rectangle(0, 0, Math.Max(Width, textWidth + 1), Height), Font, ForeColor, TextAlignment, LineAlignment, TextShift.X + DifXY.X, TextShift.Y + DifXY.Y);
            Border.DrawBorder(g, this);
        }
        #endregion
        private int textWidth;
        #region "Input Events"
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            mouseDifX = e.X;
            // Saves the current step so that OnMouseUp can restore it after a drag.
            this.stepBeforePress = this.scroolStep;
        }
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            // Only a drag (the left button held) moves the text; a hovering mouse does not.
            if (e.Button != MouseButtons.Left) return;

            // Set Scrolling Direction
            scroolStep = e.X - mouseDifX < 0 ? 1 : -1;
            // The text follows the pointer only after it moves more than quickScroolStep pixels.
            // With 13, a 14 px drag shifts the text by 14 and moves the anchor.
            if (Math.Abs(e.X - mouseDifX) > quickScroolStep)
            {
                LineXOffset += e.X - mouseDifX;
                mouseDifX = e.X;
            }
        }
        
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            this.mouseDifX = 0;
            this.scroolStep = stepBeforePress;
        }
        
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.KeyCode == Keys.Left)
                scroolStep = quickScroolStep;
            if (e.KeyCode == Keys.Right)
                scroolStep = -quickScroolStep;
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);
            // Releasing an arrow key keeps its direction but goes back to single-pixel steps.
            if (e.KeyCode == Keys.Left)
                scroolStep = 1;
            if (e.KeyCode == Keys.Right)
                scroolStep = -1;
            // Return or Space toggles scrolling on and off.
            if (e.KeyCode == Keys.Return || e.KeyCode == Keys.Space)
                if (this.Scrooling)
                    this.StopScroll();
                else
                    this.StartScroll();
        }
        #endregion


        #region "VirtualBasesProps"
        #region Line Shift
        public int LineXOffset
        {
            get
            {
                return TextShift.X;
            }
            // Refresh repaints at once, so every timer tick redraws the label.
            set
            {
                RecalculateTextShift(value);
                Refresh();
            }
        }

        /// <summary>
        /// Wraps the text around. Once it has fully left on the left side while moving left, it
        /// restarts at the right edge. Once it passes the right edge while moving right, it
        /// restarts fully hidden on the left. For example, with Width 100 and textWidth 250, X runs
        /// from 100 down to -251 and then jumps back to 100.
        /// </summary>
        private void RecalculateTextShift(int value)
        {
            Point p = TextShift;
            p.X = value;

            if (p.X < -textWidth && scroolStep > -1)
                p.X = this.Width;

            if (p.X > this.Width && scroolStep < 0)
                p.X = -textWidth;
            TextShift = p;
        }
        #endregion

        
        ///<summary>
        /// Time of a scroll step in ms. Increase to make scroll to slow, decrece to make it fast.
        /// Default value 50.
        ///</summary>
        ///<seealso cref="solneVo.Controls.wLabelExt.ScroolStep"/>
        public int ScroolDelay
        {
            get
            {
                return this.lbTimer.Interval;
            }
            set
            {
                this.lbTimer.Interval = value;
            }
        }

        ///<summary>
        /// Value of a scrool step in pixels.
        /// Signed value: positive - move left, negative - move right. 
        /// Default value 1.
        ///</summary>
        ///<seealso cref="solneVo.Controls.wLabelExt.ScroolDelay"/>
        public int ScroolStep
        {
            get { return scroolStep; }
            set { scroolStep = value; }
        }
        private int scroolStep = 1;
        private int stepBeforePress;

        ///<summary>
        /// Value of a quick scrool step in pixels.
        /// Used while the Left or Right key is held down.
        /// Example: If you hold down a right key - scroll step will be -13 in scroll function!
        /// The same to left: scroll step will be 13 in scroll function if you hold a left key down.
        /// Default value 13.
        ///</summary>
        ///<seealso cref="solneVo.Controls.wLabelExt.ScroolDelay"/>
        ///<seealso cref="solneVo.Controls.wLabelExt.ScroolStep"/>
        public int QuickScroolStep
        {
            get { return quickScroolStep; }
            set { quickScroolStep = value; }
        }
        private int quickScroolStep = 13;

        ///<summary>
        /// Gets the value that indicates wether label is scrooling.
        ///</summary>
        public bool Scrooling
        {
            get { return lbTimer.Enabled; }
        }

        ///<summary>
        /// Starts scroolling.
        ///</summary>
        ///<seealso cref="solneVo.Controls.wLabelExt.StopScroll()"/>
        public void StartScroll()
        {
            this.lbTimer.Enabled = true;
            // Scrolling always starts with the text at the right edge.
            LineXOffset = this.Width;
        }


        ///<summary>
        /// Stop scroolling.
        ///</summary>
        ///<seealso cref="solneVo.Controls.wLabelExt.StartScroll()"/>
        public void StopScroll()
        {
            this.lbTimer.Enabled = false;
        }
        ///<summary>
        /// Gets or sets the text of a label
        ///</summary>
        public override string Text
        {
            get
            {
                return base.Text;
            }
            set
            {
                if (base.Text != value)
                {
                    base.Text = value;
                    // Empty text keeps the width measured last.
                    if (base.Text.Length > 0)
                    {
                        // Calculate the Width of a Text String for defining full scroll.
                        using (var g = this.CreateGraphics())
                            textWidth = Convert.ToInt32(g.MeasureString(base.Text, this.Font).Width);
                    }
                    this.Invalidate();
                }
            }
        }
        #endregion
        private System.Windows.Forms.Timer lbTimer;
        private int mouseDifX;
    }
}
