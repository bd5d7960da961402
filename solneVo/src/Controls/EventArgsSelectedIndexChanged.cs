/*
 * Event data holding the selection index from before a change; wComboBox raises it with the old
 * index, which is -1 when nothing was selected.
 */
using System;

namespace solneVo.Controls
{
    public class EventArgsSelectedIndexChanged : EventArgs
    {
        private int previouvsIndex;

        public EventArgsSelectedIndexChanged(int pIndex)
        {
            PreviouvsIndex = pIndex;
        }

        public int PreviouvsIndex
        {
            get
            {
                return previouvsIndex;
            }
            set
            {
                previouvsIndex = value;
            }
        }
    }
}
