/*
 * Base window that implements IwControl so solneVo controls can treat it as their parent. Painting
 * is double buffered: OnPaint has OnDrawBackFace draw into BufferImage, a bitmap kept at the
 * client size, and then copies it to the screen. Derived forms override OnDrawBackFace instead of
 * OnPaint. Left-button drags are measured against an anchor point, and each step longer than
 * TouchFlowStepX or TouchFlowStepY goes to OnTouchFlow, which may synthesize a KeyDown and then
 * raises TouchFlow. Mouse up compares the whole drag to synthesize KeyUp. After load, a
 * SystemState watcher forwards display rotation changes as OrientationChanged.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using solneVo.Drawing;
using solneVo.OS;
using solneVo.Controls;

using Microsoft.WindowsMobile.Status;

namespace solneVo
{
    public class wForm : Form , solneVo.Controls.IwControl
    {

        private Bitmap bufferImage;
        private SystemState orientationWatcher;
        private IwFaceStyle faceStyleInterface = null;

        
        #region Protected Fields

        /// <summary>
        /// mouseDownCoord is the press point, used by OnMouseUp to measure the whole drag.
        /// mouseMoveCoord is the moving anchor that OnMouseMove resets after each flow step.
        /// </summary>
        protected Point mouseDownCoord;
        protected Point mouseMoveCoord;
        /// <summary>
        /// Default flow threshold of 30 pixels on each axis; a drag must move strictly more than
        /// this to count.
        /// </summary>
        protected int mTouchFlowStepX = 30, mTouchFlowStepY = 30;
        
        #endregion
        /// <summary>
        /// True from the first flow of a drag until the end of OnMouseUp.
        /// </summary>
        private bool touchFlowed;
        private Controls.EventHandlerTouchFlow mTouchFlowEvents;
        private EventHandler orientationChangedEvents;
        private bool m_SuspendedLayout;
        private System.ComponentModel.IContainer components;


        #region Ctor
        public wForm(){
              InitializeComponent();
        }
        #endregion
        
        #region Events & Virtual Methods

        #region Private Handlers
        private Controls.TouchFlowKeyOptions _TouchFlowKeyOptions;
        #endregion

        #endregion

        #region IwControl (Overrides)
        #region Public Members

        #region Public Properties
        /// <summary>
        /// If the parent does not implement IwControl, the cast throws and the getter returns null.
        /// In the setter, an IwControl that is not a Control fails the cast and is reported as a
        /// general Exception with a fixed message.
        /// </summary>
        public new solneVo.Controls.IwControl Parent {
            get{
                try
                {
                    if (base.Parent != null)
                        return (Controls.IwControl)base.Parent;
                    else
                        return null;
                }
                catch
                {
                    return null;
                }
            }
            set{
            try{
                base.Parent = (Control)value;
                return;
            }
            catch{
                throw new Exception("Parent From(set) property cast to IwControl exception.");
            }
            }
        }
        public Bitmap BufferImage {
            get {
                // The bitmap is created on first use and recreated whenever the client size no
                // longer matches. Callers always get a bitmap of the current size, but one they
                // took earlier may already be disposed.
                if (bufferImage == null) 
                { 
                    bufferImage = new Bitmap(this.ClientSize.Width, this.ClientSize.Height); 
                }
                else
                {
                    if (this.ClientSize.Width != bufferImage.Width || this.ClientSize.Height != bufferImage.Height)
                    {
                        bufferImage.Dispose();
                        bufferImage = new Bitmap(this.ClientSize.Width, this.ClientSize.Height);
                    }
                }

                return bufferImage;
            }
        }
        public Bitmap FaceImage {
            get {
                return GDI.Snapshot(this);
            }
        }
        public int FocusableCount {
            get {

                // Counts only direct child controls that are both enabled and tab stops; controls
                // nested inside containers are not counted.
                int retVal = 0;
                foreach (System.Windows.Forms.Control ctrl in this.Controls)
                {
                    if (ctrl.Enabled && ctrl.TabStop)
                        retVal++;
                }

                return retVal;
            }
        }

        public IwFaceStyle FaceStyleInterface
        {
            get{ return faceStyleInterface; }
            set
            {
                // When set, OnDrawBackFace delegates painting to this style; when null, the buffer
                // is simply cleared to BackColor.
                faceStyleInterface = value;

                if (faceStyleInterface != null)
                    faceStyleInterface = value;
             }
        }

        /// <summary>
        /// Represents keys, that will be down and up when you use touch functionality. 
        /// </summary>
        public solneVo.Controls.TouchFlowKeyOptions TfKeyOptions {
            get{return _TouchFlowKeyOptions;}
            set{_TouchFlowKeyOptions = value;}
        }

        /// <summary>
        /// Represents a value, that mean's how many pixels we have to pass, to generate KeyUp / KeyDown events.
        /// </summary>
        public int TouchFlowStepX {
            get{return mTouchFlowStepX;}
            set{mTouchFlowStepX = value;}
        }

        /// <summary>
        /// Represents a value, that mean's how many pixels we have to pass, to generate KeyUp / KeyDown events.
        /// </summary>
        public int TouchFlowStepY {
            get{return mTouchFlowStepY;}
            set{mTouchFlowStepY = value;}
        }

        #endregion

        #region Public Methods
        /// <summary>
        /// Gets a value indicating whether the control has user touch with a flow gesture.
        /// </summary>
        public bool TouchFlowed {
            get{ return touchFlowed; }
        }  
        #endregion      
      
        #endregion

        #region Protected Members

        #region Protected Methods
        /// <summary>
        /// Left empty so no background fill is painted before the buffer copy; OnPaint covers the
        /// whole client area from BufferImage.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
        }
        protected override void OnPaint(PaintEventArgs e)
    {
        // The graphics object for the bitmap is disposed before the bitmap is drawn to the screen.
        using (Graphics g = Graphics.FromImage(this.BufferImage))
        {
            this.OnDrawBackFace(g);
        }

      base.OnPaint(e);
      e.Graphics.DrawImage(this.BufferImage, 0, 0);
    }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            

            // The watcher is created at load and lives until Dispose, which detaches the handler
            // before disposing it.
            orientationWatcher = new SystemState (SystemProperty.DisplayRotation);
            orientationWatcher.Changed += OnOrientationChanged;

            // Resets the cursor to the default one once the form has loaded.
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
        }
        /// <summary>
        /// Virtual method drawing the form's back face. Override this method instead of OnPaint.
        /// </summary>        
        protected virtual void OnDrawBackFace(Graphics g)
        {
            if (faceStyleInterface != null)
                faceStyleInterface.DrawFace(g, this);
            else
                g.Clear(this.BackColor);
        }
        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            
            OS.API.SetForegroundWindow(this.Handle);
        }
        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);

            // Searches the form's children backward without wrapping, including nested controls
            // and only tab stops, and selects the control it finds; a form with no children keeps
            // focus.
            if (this.Controls.Count > 0)
                this.SelectNextControl(this, false, true, true, false);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // The key goes into the shared static wControl.KeyPressed before KeyDown handlers run.
            // This includes keys that OnTouchFlow synthesizes.
            solneVo.Controls.wControl.KeyPressed = e.KeyCode;

            base.OnKeyDown(e);  
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            //Set a point of MouseDown
            mouseDownCoord.X = e.X;
            mouseDownCoord.Y = e.Y;
            // The move anchor starts at the press point, so the first flow step is measured from
            // where the drag began.
            mouseMoveCoord.X = e.X;
            mouseMoveCoord.Y = e.Y;

            base.OnMouseDown(e);
        }
        protected override void OnMouseMove(MouseEventArgs e)
        {
            // Only a drag (the left button held, as a finger on the screen) flows; a hovering
            // mouse does not.
            if (e.Button != MouseButtons.Left) { base.OnMouseMove(e); return; }
            //Get deltas
            int deltaX = mouseMoveCoord.X - e.X;
            // Deltas are anchor minus current, so a positive deltaX means the pointer moved left
            // and a positive deltaY means it moved up.
            int deltaY = mouseMoveCoord.Y - e.Y;

            //Fire KeyDown event and raise touchFlow event
            if (Math.Abs(deltaX) > mTouchFlowStepX)
            {
                // Example: anchor X 100, pointer at 65, so deltaX is 35, more than 30, and a Left
                // flow fires. The anchor then moves to 65, so a long drag fires one flow per step.
                // Both axes are checked separately, so a diagonal move can fire two flows in one
                // event.
                if (deltaX > 0) 
                    OnTouchFlow(new TouchFlowEventArgs(Direction.Left, deltaX, deltaY));                
                if (deltaX < 0) 
                    OnTouchFlow(new TouchFlowEventArgs(Direction.Right, deltaX, deltaY));
                mouseMoveCoord.X = e.X;
            }

            //Fire KeyDown event and raise touchFlow event
            if (Math.Abs(deltaY) > mTouchFlowStepY)
            {
                if (deltaY > 0) 
                    OnTouchFlow(new TouchFlowEventArgs(Direction.Up, deltaX, deltaY));
                if (deltaY < 0) 
                    OnTouchFlow(new TouchFlowEventArgs(Direction.Down, deltaX, deltaY));
                mouseMoveCoord.Y = e.Y;
            }
            
            base.OnMouseMove(e);
        }
        protected override void OnMouseUp(MouseEventArgs e)
        {
            // MouseUp handlers run first, while TouchFlowed still reports whether this drag
            // flowed.
            base.OnMouseUp(e);

            //Get deltas
            int deltaX = mouseDownCoord.X - e.X;
            // Unlike OnMouseMove, this measures the whole drag from the press point, so one KeyUp
            // at most is synthesized per axis. Each KeyUp is sent only if the matching ku flag in
            // TfKeyOptions is set.
            int deltaY = mouseDownCoord.Y - e.Y;

            //Fire KeyUp event
            if (Math.Abs(deltaX) > mTouchFlowStepX)
            {
                if ((deltaX > 0)&&(TfKeyOptions.kuLeft))
                    this.OnKeyUp(new KeyEventArgs(Keys.Left));
                if ((deltaX < 0)&&(TfKeyOptions.kuRight))
                    this.OnKeyUp(new KeyEventArgs(Keys.Right));

                mouseDownCoord.X = e.X;
            }

            //Fire KeyUp event
            if (Math.Abs(deltaY) > mTouchFlowStepY)
            {
                if ((deltaY > 0) && (TfKeyOptions.kuUp))
                    this.OnKeyUp(new KeyEventArgs(Keys.Up));
                if ((deltaY < 0) && (TfKeyOptions.kuDown))
                    this.OnKeyUp(new KeyEventArgs(Keys.Down));

                mouseDownCoord.Y = e.Y;
            }

            // Cleared last, so TouchFlowed is true only between the first flow of a drag and the
            // end of mouse up.
            touchFlowed = false;
        }

        /// <summary>
        ///  Gets called when this control has a touch flow.
        /// </summary>
        protected virtual void OnTouchFlow(TouchFlowEventArgs e) {
            // The synthesized KeyDown, sent only if the matching kd flag is set, goes through
            // OnKeyDown and so also updates wControl.KeyPressed. TouchFlow subscribers are
            // notified after it.
            touchFlowed = true;
            switch (e.TouchFlowDirection)
            {
                case Direction.Up:
                    if(TfKeyOptions.kdUp)  
                        OnKeyDown(new KeyEventArgs(Keys.Up));                    break;
                case Direction.Right:
                    if (TfKeyOptions.kdRight)
                        OnKeyDown(new KeyEventArgs(Keys.Right));
                    break;
                case Direction.Down:
                    if (TfKeyOptions.kdDown)
                        OnKeyDown(new KeyEventArgs(Keys.Down));
                    break;
                case Direction.Left:
                    if (TfKeyOptions.kdLeft)
                        OnKeyDown(new KeyEventArgs(Keys.Left));
                    break;
            }
            
            
            if (mTouchFlowEvents != null)
                mTouchFlowEvents(e);
        }

        protected virtual void OnOrientationChanged(object sender, ChangeEventArgs args)
        {
            // Forwards the SystemState change as OrientationChanged, with this form as sender and
            // empty event args.
            if (orientationChangedEvents != null)
                orientationChangedEvents(this,new EventArgs());
        }
        #endregion
        #endregion
        
        #endregion
        #region wForm Sugar

        #region Public Members

        #region Events

        public event solneVo.Controls.EventHandlerTouchFlow TouchFlow
        {
            add { mTouchFlowEvents += value; }
            remove { mTouchFlowEvents -= value; }
        }

        public event EventHandler OrientationChanged
        {
            add { orientationChangedEvents += value; }
            remove { orientationChangedEvents -= value; }
        }
        #endregion
        #region Public Methods
        /// <summary>
        /// Make painting buffer => face.
        /// </summary>
        public void BufferToFace() {
            try {
                // Copies the current buffer straight onto the window surface without invalidating,
                // so whatever was last drawn into BufferImage appears at once.
                using (Graphics g = this.CreateGraphics()) {
                    g.DrawImage(this.BufferImage, 0,0);
                }
            }
            catch (Exception e) {
                throw e;
            }
        }
            #region WLibs.Extended.Forms.IwControlExt
            public bool SuspendedLayout {
                get {
                    try {
                        // The flag is a single bool, not a count: after two SuspendLayout calls,
                        // one ResumeLayout already sets it to false.
                        return m_SuspendedLayout;
                    } catch (Exception e) {
                        throw e;
                    }
                }
            }
            public void SuspendLayout() {
                try {
                    base.SuspendLayout();
                    // InitializeComponent calls this version too, so the flag is set during
                    // designer setup and cleared by ResumeLayout(false).
                    m_SuspendedLayout = true;
                } catch (Exception e) {
                    throw e;
                }
            }
            public void ResumeLayout() {
                try {
                    // The parameterless form always performs layout, passing true.
                    ResumeLayout(true);
                } catch (Exception e) {
                    throw e;
                }
            }
            public new void ResumeLayout(bool performLayout) {
                try {
                    base.ResumeLayout(performLayout);
                    m_SuspendedLayout = false;
                } catch (Exception e) {
                    throw e;
                }
            }
            #endregion
        #endregion
      #endregion

        #region Protected Members
        #region Protected Methods
        /// <summary>
        /// Releases the resources used by the form.
        /// </summary>
        protected override void Dispose(bool disposing) {
        if( disposing ) {
          if(components != null) {
            // The buffer and the orientation watcher are created lazily, so each is checked for
            // null. Each is nulled after release so a repeated Dispose skips it.
            components.Dispose();
          }
          if(bufferImage != null) {
            bufferImage.Dispose();
            bufferImage = null;
          }
          if(orientationWatcher != null) {
            // The handler is detached before disposal so no rotation change can reach a disposed
            // form.
            orientationWatcher.Changed -= OnOrientationChanged;
            orientationWatcher.Dispose();
            orientationWatcher = null;
          }
        }
        base.Dispose(disposing);
      }

      
        #endregion
        #endregion
        
        #endregion
        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // wForm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(240, 293);
            this.TfKeyOptions = new solneVo.Controls.TouchFlowKeyOptions();
            this.ResumeLayout(false);
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
        }
        #endregion

        #region solneVo.Controls.IwControl Members


        /// <summary>
        /// These explicit members forward to the Form's own members, so the form can be used
        /// wherever an IwControl is expected, such as a parent for solneVo controls.
        /// </summary>
        IntPtr solneVo.Controls.IwControl.Handle
        {
            get { return this.Handle; }
        }

        System.Drawing.Rectangle solneVo.Controls.IwControl.Bounds
        {
            get { return this.Bounds; }
        }

        System.Drawing.Rectangle solneVo.Controls.IwControl.ClientRectangle
        {
            get { return this.ClientRectangle; }
        }

        bool solneVo.Controls.IwControl.Enabled
        {
            // Inside an explicit implementation, Enabled and TopLevelControl resolve to the Form's
            // own Control members, not back to this interface member, so there is no recursion.
            get { return Enabled; }
            set { Enabled = value; }
        }

        System.Windows.Forms.Control solneVo.Controls.IwControl.TopLevelControl
        {
            get { return TopLevelControl; }
        }

        int solneVo.Controls.IwControl.Width
        {
            // Width and Height are exposed read-only through IwControl, even though the form
            // itself can be resized.
            get { return this.Width; }
        }

        int solneVo.Controls.IwControl.Height
        {
            get { return this.Height; }
        }

        System.Windows.Forms.Control.ControlCollection solneVo.Controls.IwControl.Controls
        {
            get { return this.Controls; }
        }

        void solneVo.Controls.IwControl.Invalidate()
        {
            this.Invalidate();
        }

        bool solneVo.Controls.IwControl.Focus()
        {
            return this.Focus();
        }


        event EventHandler solneVo.Controls.IwControl.Resize
        {
            // Handlers added through the interface events are attached to the form's own events,
            // so they fire just like direct subscriptions.
            add { this.Resize += value; }
            remove { this.Resize -= value; }
        }

        event KeyEventHandler solneVo.Controls.IwControl.KeyDown
        {
            add { this.KeyDown += value; }
            remove { this.KeyDown -= value; }
        }

        event KeyPressEventHandler solneVo.Controls.IwControl.KeyPress
        {
            add { this.KeyPress += value; }
            remove { this.KeyPress -= value; }
        }

        event KeyEventHandler solneVo.Controls.IwControl.KeyUp
        {
            add { this.KeyUp += value; }
            remove { this.KeyUp -= value; }
        }

        event MouseEventHandler solneVo.Controls.IwControl.MouseDown
        {
            add { this.MouseDown += value; }
            remove { this.MouseDown -= value; }
        }

        event MouseEventHandler solneVo.Controls.IwControl.MouseUp
        {
            add { this.MouseUp += value; }
            remove { this.MouseUp -= value; }
        }

        event PaintEventHandler solneVo.Controls.IwControl.Paint
        {
            add { this.Paint += value; }
            remove { this.Paint -= value; }
        }

        #endregion
    }
}
