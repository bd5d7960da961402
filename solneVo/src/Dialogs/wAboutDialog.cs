/*
 * Shows an about box modally. ShowDlg creates the dialog and fills the caption, heading, body and
 * credits. It then starts the credits scrolling and returns the result of ShowDialog, and the
 * using block disposes the dialog afterwards. The Done menu item is the only close action defined
 * here. It sets DialogResult, which ends the modal loop.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using solneVo.Controls;

namespace solneVo.Dialogs
{
    /// <summary>
    /// About box: a title, the text, and the credits scrolling along the bottom; Done closes it.
    /// </summary>
    public class wAboutDialog : wDialogForm
    {
        private System.Windows.Forms.MainMenu mainMenu;
        private System.Windows.Forms.MenuItem miDone;
        private wLabelGrd lbTitle;
        private wLabel lbText;
        private wLabelExt lbCredits;

        /// <summary>
        /// Shows the title, the text and the credits until the user presses Done.
        /// </summary>
        public static DialogResult ShowDlg(Form owner, string title, string text, string credits)
        {
            using (wAboutDialog dlg = new wAboutDialog())
            {
                dlg.Text = title;
                dlg.lbTitle.Text = title;
                dlg.lbText.Text = text;
                dlg.lbCredits.Text = credits;
                dlg.lbCredits.StartScroll();
                // ShowDialog blocks until DialogResult is set. The dialog is disposed only after
                // it returns.
                return dlg.ShowDialog(owner);
            }
        }

        /// <summary>
        /// Tells the user that the feature belongs to the extended version, which this free version is not.
        /// </summary>
        public static DialogResult ShowExtendedVersion(Form owner)
        {
            // The credits string is empty, so nothing shows in the bottom label.
            return ShowDlg(owner, "Extended version", "This feature is available in the extended version only.", "");
        }

        public wAboutDialog() : base()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.mainMenu = new System.Windows.Forms.MainMenu();
            this.miDone = new System.Windows.Forms.MenuItem();
            this.lbTitle = new solneVo.Controls.wLabelGrd();
            this.lbText = new solneVo.Controls.wLabel();
            this.lbCredits = new solneVo.Controls.wLabelExt();
            this.SuspendLayout();
            // 
            // mainMenu
            // 
            this.mainMenu.MenuItems.Add(this.miDone);
            // 
            // miDone
            // 
            this.miDone.Text = "Done";
            this.miDone.Click += new System.EventHandler(this.miDone_Click);
            // 
            // lbTitle
            // 
            this.lbTitle.Dock = System.Windows.Forms.DockStyle.Top;
            this.lbTitle.FillType = solneVo.Drawing.FillTypeEnum.GradientLabel;
            this.lbTitle.TextAlignment = System.Drawing.StringAlignment.Center;
            this.lbTitle.Name = "lbTitle";
            this.lbTitle.Size = new System.Drawing.Size(176, 24);
            this.lbTitle.TabStop = false;
            // 
            // lbText
            // 
            this.lbText.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lbText.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.lbText.LineAlignment = System.Drawing.StringAlignment.Near;
            this.lbText.Name = "lbText";
            this.lbText.TabStop = false;
            // 
            // lbCredits
            // 
            this.lbCredits.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.lbCredits.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.lbCredits.Name = "lbCredits";
            this.lbCredits.Size = new System.Drawing.Size(176, 20);
            this.lbCredits.TabStop = false;
            // 
            // wAboutDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(176, 180);
            this.Controls.Add(this.lbText);
            this.Controls.Add(this.lbCredits);
            this.Controls.Add(this.lbTitle);
            this.Menu = this.mainMenu;
            this.Name = "wAboutDialog";
            this.ResumeLayout(false);
        }

        private void miDone_Click(object sender, EventArgs e)
        {
            // Setting DialogResult on a modal form closes it. ShowDlg then returns OK.
            DialogResult = DialogResult.OK;
        }
    }
}
