/*
 * Turns mouse input into touch gestures. OnMouseDown records the press time and point.
 * OnMouseMove, while the left button is down, raises TouchFlow each time the pointer passes the
 * step distance from the last flow point. OnMouseUp compares the release with the press point to
 * synthesize a KeyUp, or raises TapHold for a still press held long enough. The kd and ku flags in
 * tfKeyOptions decide which synthetic KeyDown and KeyUp calls are made.
 */
using System;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using solneVo.Drawing;

namespace solneVo.Controls
{
	public class wTouchControl : wControl
	{
		/// <summary>
		/// The kd flags gate key-downs from OnTouchFlow; the ku flags gate key-ups from OnMouseUp.
		/// </summary>
		protected TouchFlowKeyOptions tfKeyOptions;

		protected Point mouseDownCoord = default(Point);

		/// <summary>
		/// The point where flow last fired, updated separately for each axis.
		/// </summary>
		protected Point mouseMoveCoord = default(Point);

		/// <summary>
		/// The distance in pixels that movement must exceed before a flow fires or a release counts
		/// as a swipe.
		/// </summary>
		protected int mTouchFlowStepX = 20;

		protected int mTouchFlowStepY = 20;

		private bool touchFlowed;

		/// <summary>
		/// Holds TickCount at the press and is replaced by the elapsed milliseconds at release.
		/// </summary>
		private int tapStart;

		private bool tapHolded;

		private EventHandlerTouchFlow touchFlowHandler;

		private EventHandler tapHoldHandler;

		public bool TouchFlowed => touchFlowed;

		public wTouchControl()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			tfKeyOptions = default(TouchFlowKeyOptions);
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			tapStart = Environment.TickCount;
			base.OnMouseDown(e);
			if (e != null)
			{
				mouseDownCoord.X = e.X;
				mouseDownCoord.Y = e.Y;
				mouseMoveCoord.X = e.X;
				mouseMoveCoord.Y = e.Y;
			}
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			// Only a drag (the left button held, as a finger on the screen) flows; a hovering
			// mouse does not.
			if (e.Button != MouseButtons.Left) { base.OnMouseMove(e); return; }
			// Positive dx means the pointer moved left. Example: last X 100 and now 75 gives dx 25
			// > 20, so a Left flow fires and X resets to 75. The axes are checked separately, so
			// one diagonal move can fire two flows.
			int dx = mouseMoveCoord.X - e.X;
			int dy = mouseMoveCoord.Y - e.Y;
			if (Math.Abs(dx) > mTouchFlowStepX)
			{
				if (dx > 0)
				{
					OnTouchFlow(new TouchFlowEventArgs(Direction.Left, dx, dy));
				}
				if (dx < 0)
				{
					OnTouchFlow(new TouchFlowEventArgs(Direction.Right, dx, dy));
				}
				mouseMoveCoord.X = e.X;
			}
			if (Math.Abs(dy) > mTouchFlowStepY)
			{
				if (dy > 0)
				{
					OnTouchFlow(new TouchFlowEventArgs(Direction.Up, dx, dy));
				}
				if (dy < 0)
				{
					OnTouchFlow(new TouchFlowEventArgs(Direction.Down, dx, dy));
				}
				mouseMoveCoord.Y = e.Y;
			}
			base.OnMouseMove(e);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			tapStart = Environment.TickCount - tapStart;
			int dx = mouseDownCoord.X - e.X;
			int dy = mouseDownCoord.Y - e.Y;
			// Horizontal takes priority over vertical. Only a release within the step on both axes
			// is considered a tap-hold.
			if (Math.Abs(dx) > mTouchFlowStepX)
			{
				if (dx > 0 && tfKeyOptions.kuLeft)
				{
					OnKeyUp(new KeyEventArgs(Keys.Left));
				}
				if (dx < 0 && tfKeyOptions.kuRight)
				{
					OnKeyUp(new KeyEventArgs(Keys.Right));
				}
				mouseDownCoord.X = e.X;
			}
			else if (Math.Abs(dy) > mTouchFlowStepY)
			{
				if (dy > 0 && tfKeyOptions.kuUp)
				{
					OnKeyUp(new KeyEventArgs(Keys.Up));
				}
				if (dy < 0 && tfKeyOptions.kuDown)
				{
					OnKeyUp(new KeyEventArgs(Keys.Down));
				}
				mouseDownCoord.Y = e.Y;
			}
			else
			{
				// With DoubleClickTime 500, only a hold of 501 to 4999 ms counts.
				tapHolded = tapStart > SystemInformation.DoubleClickTime && tapStart < SystemInformation.DoubleClickTime * 10;
				if (tapHolded)
				{
					OnTapHold(this, new EventArgs());
				}
			}
			// TouchFlowed therefore reports whether a flow fired during the current press only.
			touchFlowed = false;
		}

		/// <summary>
		/// Sets the flag, synthesizes the enabled key-down, then raises TouchFlow, so key handlers
		/// run before flow subscribers.
		/// </summary>
		protected virtual void OnTouchFlow(TouchFlowEventArgs e)
		{
			touchFlowed = true;
			switch (e.TouchFlowDirection)
			{
			case Direction.Up:
				if (tfKeyOptions.kdUp)
				{
					OnKeyDown(new KeyEventArgs(Keys.Up));
				}
				break;
			case Direction.Right:
				if (tfKeyOptions.kdRight)
				{
					OnKeyDown(new KeyEventArgs(Keys.Right));
				}
				break;
			case Direction.Down:
				if (tfKeyOptions.kdDown)
				{
					OnKeyDown(new KeyEventArgs(Keys.Down));
				}
				break;
			case Direction.Left:
				if (tfKeyOptions.kdLeft)
				{
					OnKeyDown(new KeyEventArgs(Keys.Left));
				}
				break;
			}
			if (touchFlowHandler != null)
			{
				touchFlowHandler(e);
			}
		}

		protected virtual void OnTapHold(object sender, EventArgs e)
		{
			if (tapHoldHandler != null)
			{
				tapHoldHandler(sender, e);
			}
			// TapHolded is therefore true only while TapHold handlers run.
			tapHolded = false;
		}

		public bool TapHolded => tapHolded;

		public event EventHandlerTouchFlow TouchFlow
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				touchFlowHandler = (EventHandlerTouchFlow)System.Delegate.Combine(touchFlowHandler, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				touchFlowHandler = (EventHandlerTouchFlow)System.Delegate.Remove(touchFlowHandler, value);
			}
		}

		public event EventHandler TapHold
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				tapHoldHandler = (EventHandler)System.Delegate.Combine(tapHoldHandler, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				tapHoldHandler = (EventHandler)System.Delegate.Remove(tapHoldHandler, value);
			}
		}
	}
}
