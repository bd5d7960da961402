/*
 * A label control built on wLControl that is left out of the Tab order.
 */
using System.Windows.Forms;
using System.ComponentModel;

namespace solneVo.Controls
{
    [DesignTimeVisible(true)]
    public class wLabel : wLControl
    {
        public wLabel()
        {
            this.TabStop = false;
        }
    }
}
