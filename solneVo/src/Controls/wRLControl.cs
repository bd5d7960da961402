/*
 * A left/right selector that draws its text between two arrow zones, each cBtnHeight wide. Taps in
 * a zone and Left/Right keys raise LeftKey or RightKey, while Enter, a middle double-click or a
 * tap-hold raises ItemSelect. A tap in a zone starts a worker thread that runs each handler on the
 * UI thread through Invoke. When TouchKeyPress is false, that thread waits DoubleClickTime and
 * then repeats the step until a mouse or key release sets rlkFinished.
 */
using System;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;
using solneVo.Drawing;
using ColorTranslator = solneVo.Drawing.ColorTranslator;

namespace solneVo.Controls
{
	public class wRLControl : wTouchControl
	{
		private EventHandler leftKeyHandler;

		private EventHandler rightKeyHandler;

		private EventHandler itemSelectHandler;

		/// <summary>
		/// True when no press is active. The mouse paths clear it to start a worker, and OnMouseUp,
		/// OnKeyUp or a failing handler set it again, ending any repeat loop.
		/// </summary>
		private bool rlkFinished = true;

		private bool lkSemafor;

		private bool rkSemafor;

		private bool touchKeyPress;

		/// <summary>
		/// OnMouseDown clears it for a press in an arrow zone, so a double tap on an arrow does not
		/// also select.
		/// </summary>
		private bool enabledDbClick = true;

		private HorizontalAlignment textAlign = HorizontalAlignment.Center;

		public wRLControl()
		{
			// Touch drags do not synthesize Left/Right key-downs, so a horizontal drag does not
			// step the value.
			tfKeyOptions.kdLeft = false;
			tfKeyOptions.kdRight = false;
			// Each tap makes one step, with no auto-repeat.
			TouchKeyPress = true;
			TapHold += wRLControl_TapHold;
		}

		private void wRLControl_TapHold(object sender, EventArgs e)
		{
			OnItemSelect(sender, e);
		}

		/// <summary>
		/// A startPos of 0 allows the focus highlight; any caller passing -1 suppresses it.
		/// </summary>
		protected override void DrawBackFace(Graphics g)
		{
			DrawFace(g, 0, base.Text.Length);
		}

		protected void DrawFace(Graphics g, int startPos, int textLength)
		{
			// The base draws the background and border first, so the text and arrows land on top.
			base.DrawBackFace(g);
			if (!Visible)
			{
				return;
			}
			int cBtnHeight = base.cBtnHeight;
			mBrush.Color = (Enabled ? ForeColor : SystemColors.GrayText);
			StringAlignment align = (textAlign == HorizontalAlignment.Left) ? StringAlignment.Near : ((textAlign == HorizontalAlignment.Right) ? StringAlignment.Far : StringAlignment.Center);
			// The text fills the space between the two arrow zones, placed by TextAlign. Example:
			// width 200, cBtnHeight 40 gives x 42, width 116.
			GraphicsEx.DrawLabel(g, Text, 0, 0, Font, mBrush.Color, BackColor, align, StringAlignment.Center, cBtnHeight + 2, 2, base.Width - 2 * cBtnHeight - 4, base.Height - 4, 0, ColorTranslator.ControlFaceColor, FillTypeEnum.Solid, FillDirection.LeftToRight, false);
			// When focused, the same rectangle is painted again with a gradient fill as the focus
			// mark.
			if (Focused && Enabled && startPos > -1)
			{
				GraphicsEx.DrawLabel(g, Text, 0, 0, Font, mBrush.Color, BackColor, align, StringAlignment.Center, cBtnHeight + 2, 2, base.Width - 2 * cBtnHeight - 4, base.Height - 4, 0, ColorTranslator.ControlFaceColor, FillTypeEnum.GradientLabel, FillDirection.TopToBottom, false);
			}
			// The arrows are drawn last, over the text area edges.
			wControls.DrawRightRLButton(g, this);
		}

		/// <summary>
		/// Left and Right are handled here and not passed to base, so KeyDown subscribers and
		/// KeyPressed never see them. Other keys get wControl's Up/Down focus travel.
		/// </summary>
		protected override void OnKeyDown(KeyEventArgs e)
		{
			switch (e.KeyCode)
			{
			case Keys.Right:
				OnRightKey(this, new EventArgs());
				break;
			case Keys.Left:
				OnLeftKey(this, new EventArgs());
				break;
			default:
				base.OnKeyDown(e);
				break;
			}
		}

		/// <summary>
		/// A key release also ends a mouse-started repeat.
		/// </summary>
		protected override void OnKeyUp(KeyEventArgs e)
		{
			base.OnKeyUp(e);
			if (e.KeyCode == Keys.Right || e.KeyCode == Keys.Left)
			{
				rlkFinished = true;
			}
		}

		protected override void OnKeyPress(KeyPressEventArgs e)
		{
			base.OnKeyPress(e);
			if (e.KeyChar == '\r')
			{
				OnItemSelect(this, new EventArgs());
			}
		}

		/// <summary>
		/// When the press was in an arrow zone, base.OnDoubleClick is skipped as well, so
		/// DoubleClick subscribers are not raised either.
		/// </summary>
		protected override void OnDoubleClick(EventArgs e)
		{
			if (enabledDbClick)
			{
				base.OnDoubleClick(e);
				OnItemSelect(this, new EventArgs());
			}
		}

		/// <summary>
		/// Example: with width 200 and cBtnHeight 40, X above 160 steps right, X at or below 40
		/// steps left, and anything between only re-enables double-click. A null e focuses the
		/// control and does nothing more.
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e)
		{
			Focus();
			if (e != null)
			{
				if (e.X > base.Width - base.cBtnHeight)
				{
					enabledDbClick = false;
					mRightKey(this, new EventArgs());
				}
				else if (e.X <= base.cBtnHeight)
				{
					enabledDbClick = false;
					mLeftKey(this, new EventArgs());
				}
				else
				{
					enabledDbClick = true;
				}
				// Runs after the step starts; wTouchControl records the press time and point here
				// for tap-hold and drags.
				base.OnMouseDown(e);
			}
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			rlkFinished = true;
		}

		protected virtual void OnItemSelect(object sender, EventArgs e)
		{
			if (itemSelectHandler != null)
			{
				itemSelectHandler(sender, e);
			}
		}

		public event EventHandler LeftKey
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				leftKeyHandler = (EventHandler)System.Delegate.Combine(leftKeyHandler, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				leftKeyHandler = (EventHandler)System.Delegate.Remove(leftKeyHandler, value);
			}
		}

		public event EventHandler RightKey
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				rightKeyHandler = (EventHandler)System.Delegate.Combine(rightKeyHandler, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				rightKeyHandler = (EventHandler)System.Delegate.Remove(rightKeyHandler, value);
			}
		}

		public event EventHandler ItemSelect
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				itemSelectHandler = (EventHandler)System.Delegate.Combine(itemSelectHandler, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				itemSelectHandler = (EventHandler)System.Delegate.Remove(itemSelectHandler, value);
			}
		}

		/// <summary>
		/// Ignored while a press is active. The worker makes one step, and only with TouchKeyPress
		/// false waits DoubleClickTime and then loops until rlkFinished. Each pass waits on Invoke,
		/// so the handler sets the pace.
		/// </summary>
		private void mLeftKey(object sender, EventArgs e)
		{
			if (!rlkFinished)
			{
				return;
			}
			rlkFinished = false;
			new Thread((ThreadStart)delegate
			{
				OnLeftKey(sender, e);
				if (!TouchKeyPress)
				{
					Thread.Sleep(SystemInformation.DoubleClickTime);
					while (!rlkFinished)
					{
						OnLeftKey(sender, e);
					}
				}
			}).Start();
		}

		/// <summary>
		/// Called from the worker thread and from OnKeyDown on the UI thread; Invoke runs the
		/// handler synchronously in both cases.
		/// </summary>
		protected void OnLeftKey(object sender, EventArgs e)
		{
			try
			{
				if (leftKeyHandler != null && !lkSemafor)
				{
					lkSemafor = true;
					// Invoke blocks until the handler returns on the UI thread, so repeats are
					// paced by the handler. lkSemafor drops calls that arrive while one is
					// running. A failing handler or Invoke (the control disposed) is dropped and
					// ends any repeat.
					Invoke((EventHandler)delegate
					{
						leftKeyHandler(sender, e);
					});
					lkSemafor = false;
				}
			}
			catch
			{
				lkSemafor = false;
				rlkFinished = true;
			}
		}

		/// <summary>
		/// Mirrors mLeftKey for the right zone, and also swallows any failure to start the thread.
		/// </summary>
		private void mRightKey(object sender, EventArgs e)
		{
			try
			{
				if (rlkFinished)
				{
					rlkFinished = false;
					new Thread((ThreadStart)delegate
					{
						OnRightKey(sender, e);
						if (!TouchKeyPress)
						{
							Thread.Sleep(SystemInformation.DoubleClickTime);
							while (!rlkFinished)
							{
								OnRightKey(sender, e);
							}
						}
					}).Start();
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Mirrors OnLeftKey, with rkSemafor as its own guard.
		/// </summary>
		protected void OnRightKey(object sender, EventArgs e)
		{
			try
			{
				if (rightKeyHandler != null && !rkSemafor)
				{
					rkSemafor = true;
					Invoke((EventHandler)delegate
					{
						rightKeyHandler(sender, e);
					});
					rkSemafor = false;
				}
			}
			catch
			{
				rkSemafor = false;
				rlkFinished = true;
			}
		}

		/// <summary>
		/// Read only by DrawFace; setting it does not repaint.
		/// </summary>
		public HorizontalAlignment TextAlign
		{
			get
			{
				return textAlign;
			}
			set
			{
				textAlign = value;
			}
		}

		public bool TouchKeyPress
		{
			get
			{
				return touchKeyPress;
			}
			set
			{
				touchKeyPress = value;
			}
		}
	}
}
