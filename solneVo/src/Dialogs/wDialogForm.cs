/*
 * Base dialog on wForm. The public constructor sets a 176x180 client area, while the protected one
 * only stores a parent form.
 */
using System.Windows.Forms;
using System.Drawing;

namespace solneVo.Dialogs
{
    public class wDialogForm : wForm
    {
        private readonly wForm form;

        public wDialogForm()
        {
            InitializeComponent();
        }

        protected wDialogForm(wForm parent)
        {
            form = parent;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // wDialogForm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.ClientSize = new System.Drawing.Size(176, 180);
            this.Name = "wDialogForm";
            this.ResumeLayout(false);
        }
    }
}
