/*
 * Holds the data types of touch-drag handling. The key options choose which arrow keys a drag
 * produces. The event arguments carry the drag's direction and its x and y offsets, and the
 * delegates deliver them.
 */
using System;
using solneVo.Drawing;

namespace solneVo.Controls
{
    /// <summary>
    /// Which arrow keys a drag sends: kd* on the drag's direction, ku* when the finger lifts.
    /// </summary>
    public struct TouchFlowKeyOptions
    {
        public bool kdUp;
        public bool kdDown;
        public bool kdLeft;
        public bool kdRight;
        public bool kuUp;
        public bool kuDown;
        public bool kuLeft;
        public bool kuRight;
    }

    public class TouchFlowEventArgs : EventArgs
    {
        /// <summary>
        /// The values are set only here. The private setters keep handlers from changing them.
        /// </summary>
        public TouchFlowEventArgs(Direction direction, int dx, int dy)
        {
            TouchFlowDirection = direction;
            DX = dx;
            DY = dy;
        }

        public Direction TouchFlowDirection { get; private set; }

        public int DX { get; private set; }

        public int DY { get; private set; }
    }

    public delegate void EventHandlerTouchFlow(TouchFlowEventArgs e);

    public delegate void EventHandlerSelectedIndexChanged(object sender, EventArgsSelectedIndexChanged e);
}
