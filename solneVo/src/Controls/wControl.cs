/*
 * A ScrollableControl base that draws its face into an offscreen bitmap and then copies that
 * bitmap onto the window, replacing the normal paint pass. OnPaint calls RefreshFace. RefreshFace
 * skips drawing while the control is hidden or while this control or any ancestor has layout
 * suspended. Otherwise it has DrawBackFace fill BufferImage, and BufferToFace copies the result to
 * the screen. Up and Down keys move focus between siblings and out of the parent group. The static
 * KeyPressed records the last key, and OnGotFocus reads it to choose which child takes focus.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using solneVo.Drawing;
using ColorTranslator = solneVo.Drawing.ColorTranslator;

namespace solneVo.Controls
{
	public class wControl : ScrollableControl, IwControl
	{
		/// <summary>
		/// Set at the end of Dispose; InvokeRefresh checks it so a marshalled refresh does nothing
		/// once the control is disposed.
		/// </summary>
		protected bool disposed;

		/// <summary>
		/// Created from ForeColor and released in Dispose.
		/// </summary>
		protected Pen mPen;

		/// <summary>
		/// Created from BackColor; subclasses reset its Color before drawing text, so its colour
		/// between draws is whatever the last drawer left.
		/// </summary>
		protected SolidBrush mBrush;

		protected Bitmap bufferImage;

		private wBorderOptions border;

		protected IwFaceStyle faceStyleInterface;

		/// <summary>
		/// Set by SuspendLayout and cleared by ResumeLayout(bool); IsSuspended reads this field
		/// directly on ancestor wControls.
		/// </summary>
		public bool m_SuspendedLayout;

		/// <summary>
		/// Cached once so Refresh can pass the same delegate to Invoke from any thread.
		/// </summary>
		private EventHandler ehInvokeRefresh;

		/// <summary>
		/// Static, so it is shared by every wControl: the last key any of them saw in OnKeyDown.
		/// </summary>
		public static Keys KeyPressed;

		nint IwControl.Handle => base.Handle;

		Rectangle IwControl.Bounds => base.Bounds;

		Rectangle IwControl.ClientRectangle => base.ClientRectangle;

		bool IwControl.Enabled
		{
			get
			{
				return base.Enabled;
			}
			set
			{
				base.Enabled = value;
			}
		}

		Control IwControl.TopLevelControl => base.TopLevelControl;

		int IwControl.Width => base.Width;

		int IwControl.Height => base.Height;

		ControlCollection IwControl.Controls => base.Controls;

		public wControl()
		{
			InitializeComponent();
			ehInvokeRefresh = InvokeRefresh;
		}

		/// <summary>
		/// Not disposing: on the finalizer thread the window and child controls belong to the UI
		/// thread and may already be finalized.
		/// </summary>
		~wControl()
		{
			Dispose(false);
		}

		protected override void Dispose(bool disposing)
		{
			// Each resource is nulled after disposal, so a second call finds the fields null and
			// skips them.
			base.Dispose(disposing);
			if (mPen != null)
			{
				mPen.Dispose();
				mPen = null;
			}
			if (mBrush != null)
			{
				mBrush.Dispose();
				mBrush = null;
			}
			if (bufferImage != null)
			{
				bufferImage.Dispose();
				bufferImage = null;
			}
			disposed = true;
		}

		private void InitializeComponent()
		{
			base.BackColor = ColorTranslator.BackColor;
			base.ForeColor = ColorTranslator.ForeColor;
			mPen = new Pen(ForeColor);
			mBrush = new SolidBrush(BackColor);
			border = new wBorderOptions();
			border.Mode = BorderMode.FixedSingle;
			border.Edge = false;
			base.Font = new Font(FontFamily.GenericSansSerif, 10f, FontStyle.Bold);
		}

		/// <summary>
		/// The protected setter means that, through a wControl reference, only derived classes
		/// assign the colour.
		/// </summary>
		public new Color ForeColor
		{
			get
			{
				return base.ForeColor;
			}
			protected set
			{
				base.ForeColor = value;
			}
		}

		public new Color BackColor
		{
			get
			{
				return base.BackColor;
			}
			protected set
			{
				base.BackColor = value;
			}
		}

		/// <summary>
		/// A parent that is not an IwControl makes the cast throw, so the getter returns null. A
		/// failed cast in the setter is swallowed and leaves the parent unchanged.
		/// </summary>
		public new IwControl Parent
		{
			get
			{
				try
				{
					return (IwControl)base.Parent;
				}
				catch
				{
					return null;
				}
			}
			set
			{
				try
				{
					base.Parent = (Control)value;
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// Counts only direct children that are both enabled and tab stops. SelectNextControl
		/// compares TabIndex against this count.
		/// </summary>
		public int FocusableCount
		{
			get
			{
				int count = 0;
				foreach (Control control in base.Controls)
				{
					if (control.Enabled && control.TabStop)
					{
						count++;
					}
				}
				return count;
			}
		}

		/// <summary>
		/// Allocated at ClientSize on first use and replaced whenever the client size differs. For
		/// example, a resize from 100x30 to 120x30 disposes the old bitmap and returns a new 120x30
		/// one. A zero width or height makes the Bitmap constructor throw.
		/// </summary>
		public virtual Bitmap BufferImage
		{
			get
			{
				if (bufferImage == null)
				{
					bufferImage = new Bitmap(base.ClientSize.Width, base.ClientSize.Height);
				}
				else if (base.ClientSize.Width != bufferImage.Width || base.ClientSize.Height != bufferImage.Height)
				{
					bufferImage.Dispose();
					bufferImage = new Bitmap(base.ClientSize.Width, base.ClientSize.Height);
				}
				return bufferImage;
			}
		}

		public wBorderOptions Border => border;

		/// <summary>
		/// On a smartphone this returns GDI.GetDpiX(20); otherwise it returns the control height,
		/// so wRLControl's arrow zones are square.
		/// </summary>
		public int cBtnHeight
		{
			get
			{
				if (!GDI.IsSmartPhone)
				{
					return base.Height;
				}
				return GDI.GetDpiX(20);
			}
		}

		/// <summary>
		/// Null is ignored, so once a face style is set, it cannot be cleared back to the plain
		/// BackColor fill through this property.
		/// </summary>
		protected virtual IwFaceStyle FaceStyleInterface
		{
			get
			{
				return faceStyleInterface;
			}
			set
			{
				if (value != null)
				{
					faceStyleInterface = value;
				}
			}
		}

		/// <summary>
		/// Forwards focus to a child when any is focusable. Arriving by Up picks TabIndex Count-1,
		/// otherwise TabIndex 0. SetFocus matches TabIndex rather than position, so nothing moves
		/// if no enabled child has that index.
		/// </summary>
		protected override void OnGotFocus(EventArgs e)
		{
			base.OnGotFocus(e);
			if (FocusableCount > 0)
			{
				if (KeyPressed == Keys.Up)
				{
					SetFocus(base.Controls, base.Controls.Count - 1);
				}
				else
				{
					SetFocus(base.Controls, 0);
				}
			}
			Refresh();
		}

		protected override void OnLostFocus(EventArgs e)
		{
			base.OnLostFocus(e);
			Invalidate();
		}

		/// <summary>
		/// Left empty because DrawBackFace paints the whole face, background included, into the
		/// buffer.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
		}

		/// <summary>
		/// Draws through RefreshFace rather than e.Graphics, and base.OnPaint is not called, so
		/// Paint subscribers are not raised from here.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			try
			{
				RefreshFace();
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			// Taking focus here runs OnGotFocus, which may pass focus on to a child.
			Focus();
		}

		/// <summary>
		/// Fills the buffer with BackColor, or with the face style when one is set. A border is
		/// then drawn in ForeColor when focused, else in ControlFaceColor. Its edge colours come
		/// from the parent's buffer, or the grandparent's when the grandparent exists and is not
		/// the top-level control, at this control's Bounds. Parent must be non-null.
		/// </summary>
		protected virtual void DrawBackFace(Graphics g)
		{
			if (faceStyleInterface == null)
			{
				g.Clear(BackColor);
			}
			else
			{
				faceStyleInterface.DrawFace(g, this);
			}
			if (Border.Mode != BorderMode.None)
			{
				Color borderColor = (Focused ? ColorTranslator.ForeColor : ColorTranslator.ControlFaceColor);
				IwControl parent = Parent;
				Bitmap bufImg = ((parent.Parent != null && (object)parent.Parent != parent.TopLevelControl) ? Parent.Parent.BufferImage : Parent.BufferImage);
				Color[] edgeColors = BitmapEx.GetEdgeColors(bufImg, Bounds.X, Bounds.Y, Bounds.Width, Bounds.Height);
				GraphicsEx.DrawRectangle(g, edgeColors, borderColor, 0, 0, Width, Height, BorderMode.FixedSingle, Border.Edge);
			}
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			// Recorded before base.OnKeyDown, so KeyDown handlers and a later OnGotFocus on
			// another control can read it.
			KeyPressed = e.KeyCode;
			base.OnKeyDown(e);
			switch (e.KeyCode)
			{
			case Keys.Up:
				SelectPrevControl();
				break;
			case Keys.Down:
				SelectNextControl();
				break;
			}
		}

		/// <summary>
		/// The arrow keys reach OnKeyDown, as on the Compact Framework; a desktop form would take them
		/// for its own focus travel first.
		/// </summary>
		protected override bool IsInputKey(Keys keyData)
		{
			return (keyData >= Keys.Left && keyData <= Keys.Down) || base.IsInputKey(keyData);
		}

		protected virtual void RefreshFace()
		{
			if (Visible && !SuspendedLayout)
			{
				RedrawFace();
			}
		}

		/// <summary>
		/// Needs an IwControl parent, because DrawBackFace reads the parent's buffer. The Graphics
		/// on the buffer is disposed before the copy to the screen.
		/// </summary>
		public void RedrawFace()
		{
			if (Parent != null)
			{
				using (Graphics g = Graphics.FromImage(BufferImage))
				{
					DrawBackFace(g);
				}
				BufferToFace();
			}
		}

		/// <summary>
		/// Draws the buffer at the origin through CreateGraphics, outside any paint cycle.
		/// </summary>
		public void BufferToFace()
		{
			using Graphics g = CreateGraphics();
			g.DrawImage(BufferImage, 0, 0);
		}

		public bool SuspendedLayout
		{
			get
			{
				try
				{
					return m_SuspendedLayout || IsSuspended(this);
				}
				catch (Exception ex)
				{
					throw ex;
				}
			}
		}

		/// <summary>
		/// Stops at a null Parent, which also happens when base.Parent is not an IwControl. A wForm
		/// contributes its own SuspendedLayout.
		/// </summary>
		private bool IsSuspended(IwControl ctrl)
		{
			try
			{
				bool result = false;
				if (ctrl != null)
				{
					// A suspended wControl or wForm anywhere up the chain counts.
					result = (ctrl is wControl && ((wControl)ctrl).m_SuspendedLayout) || (ctrl is wForm && ((wForm)ctrl).SuspendedLayout) || IsSuspended(ctrl.Parent);
				}
				return result;
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		public new void SuspendLayout()
		{
			try
			{
				base.SuspendLayout();
				m_SuspendedLayout = true;
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Unlike ResumeLayout(bool), this overload also repaints the face afterwards.
		/// </summary>
		public new void ResumeLayout()
		{
			try
			{
				ResumeLayout(performLayout: true);
				Refresh();
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		public new void ResumeLayout(bool performLayout)
		{
			try
			{
				base.ResumeLayout(performLayout);
				m_SuspendedLayout = false;
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Runs on the UI thread through Invoke and checks suspension and disposal again there.
		/// </summary>
		private void InvokeRefresh(object sender, EventArgs e)
		{
			if (!SuspendedLayout && !disposed)
			{
				base.Refresh();
			}
		}

		/// <summary>
		/// Off the UI thread, Invoke blocks until the delegate has run. On the UI thread,
		/// base.Refresh is called directly, and the resulting paint reaches RefreshFace, which
		/// applies the suspension check.
		/// </summary>
		public override void Refresh()
		{
			try
			{
				if (base.InvokeRequired)
				{
					Invoke(ehInvokeRefresh);
					if (!SuspendedLayout && !disposed)
					{
						Invoke(ehInvokeRefresh);
					}
				}
				else
				{
					base.Refresh();
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Focuses the first enabled control in the collection whose TabIndex matches. TabStop is
		/// not checked.
		/// </summary>
		public static void SetFocus(ControlCollection Controls, int TabIndex)
		{
			foreach (Control control in Controls)
			{
				if (control.TabIndex == TabIndex && control.Enabled)
				{
					control.Focus();
					break;
				}
			}
		}

		/// <summary>
		/// At TabIndex 0 or below, asks the grandparent to move focus before the parent, leaving
		/// the group. If that is not possible, it steps back within the parent, wrapping. Parent
		/// must be non-null.
		/// </summary>
		public bool SelectPrevControl()
		{
			Control parent = (Control)Parent;
			if (TabIndex <= 0 && parent.Parent != null && parent.Parent.SelectNextControl(parent, forward: false, tabStopOnly: true, nested: false, wrap: true))
			{
				return true;
			}
			return parent.SelectNextControl(this, forward: false, tabStopOnly: true, nested: true, wrap: true);
		}

		/// <summary>
		/// Example: a parent with 3 focusable children and this at TabIndex 2 first tries to leave
		/// the group through the grandparent. This relies on TabIndex values running densely from
		/// 0.
		/// </summary>
		public bool SelectNextControl()
		{
			Control parent = (Control)Parent;
			if (TabIndex >= Parent.FocusableCount - 1 && parent.Parent != null && parent.Parent.SelectNextControl(parent, forward: true, tabStopOnly: true, nested: false, wrap: true))
			{
				return true;
			}
			return parent.SelectNextControl(this, forward: true, tabStopOnly: true, nested: true, wrap: true);
		}

		/// <summary>
		/// These explicit IwControl members forward to the base Control.
		/// </summary>
		void IwControl.Invalidate()
		{
			Invalidate();
		}

		bool IwControl.Focus()
		{
			return Focus();
		}

		event EventHandler IwControl.Resize
		{
			add
			{
				base.Resize += value;
			}
			remove
			{
				base.Resize -= value;
			}
		}

		event KeyEventHandler IwControl.KeyDown
		{
			add
			{
				base.KeyDown += value;
			}
			remove
			{
				base.KeyDown -= value;
			}
		}

		event KeyPressEventHandler IwControl.KeyPress
		{
			add
			{
				base.KeyPress += value;
			}
			remove
			{
				base.KeyPress -= value;
			}
		}

		event KeyEventHandler IwControl.KeyUp
		{
			add
			{
				base.KeyUp += value;
			}
			remove
			{
				base.KeyUp -= value;
			}
		}

		event MouseEventHandler IwControl.MouseDown
		{
			add
			{
				base.MouseDown += value;
			}
			remove
			{
				base.MouseDown -= value;
			}
		}

		event MouseEventHandler IwControl.MouseUp
		{
			add
			{
				base.MouseUp += value;
			}
			remove
			{
				base.MouseUp -= value;
			}
		}

		event PaintEventHandler IwControl.Paint
		{
			add
			{
				base.Paint += value;
			}
			remove
			{
				base.Paint -= value;
			}
		}
	}
}
