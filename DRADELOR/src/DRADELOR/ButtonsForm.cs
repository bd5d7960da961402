/*
 * A modal dialog for viewing and changing the five hotkeys stored in a DradelorSettings object.
 * ShowDlg creates the form and copies each hotkey from the settings into its wButtonKey control,
 * then shows the form modally. Only an OK result copies the keys back, and the form is disposed on
 * every path. The Done and Cancel menu items set DialogResult, which closes the modal form. The
 * grid's comma-separated label text runs top to bottom in the same order as the buttons' vertical
 * positions (y of 3, 31, 59, 87 and 115).
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using solneVo.Controls;

namespace DRADELOR {
    public class ButtonsForm : solneVo.Dialogs.wDialogForm {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.MainMenu mainMenu1;
        private System.Windows.Forms.MenuItem miDone;
        private System.Windows.Forms.MenuItem miCancel;
        private solneVo.Controls.wGridLabels wGridLabels1;
        private solneVo.Controls.wButtonKey bkNextPat;
        private solneVo.Controls.wButtonKey bkBmpDown;
        private solneVo.Controls.wButtonKey bkBmpUp;
        private solneVo.Controls.wButtonKey bkPlayStop;
        private solneVo.Controls.wButtonKey bkPrevPat;
        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing) {
                if (components != null) {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.miDone = new System.Windows.Forms.MenuItem();
            this.miCancel = new System.Windows.Forms.MenuItem();
            this.wGridLabels1 = new solneVo.Controls.wGridLabels();
            this.bkPrevPat = new solneVo.Controls.wButtonKey();
            this.bkNextPat = new solneVo.Controls.wButtonKey();
            this.bkBmpDown = new solneVo.Controls.wButtonKey();
            this.bkBmpUp = new solneVo.Controls.wButtonKey();
            this.bkPlayStop = new solneVo.Controls.wButtonKey();
            this.wGridLabels1.SuspendLayout();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.miDone,
            this.miCancel});
            // 
            // miDone
            // 
            this.miDone.Text = "Done";
            this.miDone.Click += new System.EventHandler(this.miDone_Click);
            // 
            // miCancel
            // 
            this.miCancel.Text = "Cancel";
            this.miCancel.Click += new System.EventHandler(this.miCancel_Click);
            // 
            // wGridLabels1
            // 
            this.wGridLabels1.Controls.AddRange(new System.Windows.Forms.Control[] {
            this.bkPrevPat,
            this.bkNextPat,
            this.bkBmpDown,
            this.bkBmpUp,
            this.bkPlayStop});
            this.wGridLabels1.Dock = System.Windows.Forms.DockStyle.Top;
            this.wGridLabels1.HorizontalSpace = 2;
            this.wGridLabels1.Location = new System.Drawing.Point(0, 0);
            this.wGridLabels1.Name = "wGridLabels1";
            this.wGridLabels1.Orientation = solneVo.Controls.OrientationEnum.FromTop;
            this.wGridLabels1.Parent = this;
            this.wGridLabels1.Size = new System.Drawing.Size(176, 145);
            this.wGridLabels1.Stretch = true;
            this.wGridLabels1.TabIndex = 0;
            this.wGridLabels1.Text = "Play/Stop,BPM Up,BPM Down,Next Pattern,Prev Pattern";
            this.wGridLabels1.VerticalSpace = 2;
            // 
            // bkPrevPat
            // 
            this.bkPrevPat.FaceStyleInterface.Reverse = false;
            this.bkPrevPat.FaceStyleInterface.wfsGradient.GradientColorTo = System.Drawing.SystemColors.ScrollBar;
            this.bkPrevPat.FaceStyleInterface.wfsGradient.GradientFillDirection = solneVo.Drawing.FillDirection.Horizontal;
            this.bkPrevPat.FaceStyleInterface.wfsGradient.GradientType = solneVo.Drawing.FillTypeEnum.Radial;
            this.bkPrevPat.FaceStyleInterface.wfsGradient.Reverse = false;
            this.bkPrevPat.FaceStyleInterface.wfsImage.AlphaBitmap = null;
            this.bkPrevPat.FaceStyleInterface.wfsImage.DstRect = new System.Drawing.Rectangle(0, 0, 0, 0);
            this.bkPrevPat.FaceStyleInterface.wfsImage.Image = null;
            this.bkPrevPat.FaceStyleInterface.wfsImage.ImageSizeMode = solneVo.Drawing.ImageSizeMode.CenterImage;
            this.bkPrevPat.FaceStyleInterface.wfsImage.Reverse = false;
            this.bkPrevPat.FaceStyleInterface.wfsImage.SrcRect = new System.Drawing.Rectangle(0, 0, 0, 0);
            this.bkPrevPat.FaceStyleInterface.wfsImage.TransparentColor = System.Drawing.Color.Transparent;
            this.bkPrevPat.hwKey = System.Windows.Forms.Keys.Return;
            this.bkPrevPat.LineAlignment = System.Drawing.StringAlignment.Center;
            this.bkPrevPat.Location = new System.Drawing.Point(82, 115);
            this.bkPrevPat.Name = "bkPrevPat";
            this.bkPrevPat.Parent = this.wGridLabels1;
            this.bkPrevPat.Size = new System.Drawing.Size(92, 26);
            this.bkPrevPat.TabIndex = 4;
            this.bkPrevPat.Text = "Return";
            this.bkPrevPat.TextAlignment = System.Drawing.StringAlignment.Center;
            // 
            // bkNextPat
            // 
            this.bkNextPat.FaceStyleInterface.Reverse = false;
            this.bkNextPat.FaceStyleInterface.wfsGradient.GradientColorTo = System.Drawing.SystemColors.ScrollBar;
            this.bkNextPat.FaceStyleInterface.wfsGradient.GradientFillDirection = solneVo.Drawing.FillDirection.Horizontal;
            this.bkNextPat.FaceStyleInterface.wfsGradient.GradientType = solneVo.Drawing.FillTypeEnum.Radial;
            this.bkNextPat.FaceStyleInterface.wfsGradient.Reverse = false;
            this.bkNextPat.FaceStyleInterface.wfsImage.AlphaBitmap = null;
            this.bkNextPat.FaceStyleInterface.wfsImage.DstRect = new System.Drawing.Rectangle(0, 0, 0, 0);
            this.bkNextPat.FaceStyleInterface.wfsImage.Image = null;
            this.bkNextPat.FaceStyleInterface.wfsImage.ImageSizeMode = solneVo.Drawing.ImageSizeMode.CenterImage;
            this.bkNextPat.FaceStyleInterface.wfsImage.Reverse = false;
            this.bkNextPat.FaceStyleInterface.wfsImage.SrcRect = new System.Drawing.Rectangle(0, 0, 0, 0);
            this.bkNextPat.FaceStyleInterface.wfsImage.TransparentColor = System.Drawing.Color.Transparent;
            this.bkNextPat.hwKey = System.Windows.Forms.Keys.Return;
            this.bkNextPat.LineAlignment = System.Drawing.StringAlignment.Center;
            this.bkNextPat.Location = new System.Drawing.Point(82, 87);
            this.bkNextPat.Name = "bkNextPat";
            this.bkNextPat.Parent = this.wGridLabels1;
            this.bkNextPat.Size = new System.Drawing.Size(92, 26);
            this.bkNextPat.TabIndex = 3;
            this.bkNextPat.Text = "Return";
            this.bkNextPat.TextAlignment = System.Drawing.StringAlignment.Center;
            // 
            // bkBmpDown
            // 
            this.bkBmpDown.FaceStyleInterface.Reverse = false;
            this.bkBmpDown.FaceStyleInterface.wfsGradient.GradientColorTo = System.Drawing.SystemColors.ScrollBar;
            this.bkBmpDown.FaceStyleInterface.wfsGradient.GradientFillDirection = solneVo.Drawing.FillDirection.Horizontal;
            this.bkBmpDown.FaceStyleInterface.wfsGradient.GradientType = solneVo.Drawing.FillTypeEnum.Radial;
            this.bkBmpDown.FaceStyleInterface.wfsGradient.Reverse = false;
            this.bkBmpDown.FaceStyleInterface.wfsImage.AlphaBitmap = null;
            this.bkBmpDown.FaceStyleInterface.wfsImage.DstRect = new System.Drawing.Rectangle(0, 0, 0, 0);
            this.bkBmpDown.FaceStyleInterface.wfsImage.Image = null;
            this.bkBmpDown.FaceStyleInterface.wfsImage.ImageSizeMode = solneVo.Drawing.ImageSizeMode.CenterImage;
            this.bkBmpDown.FaceStyleInterface.wfsImage.Reverse = false;
            this.bkBmpDown.FaceStyleInterface.wfsImage.SrcRect = new System.Drawing.Rectangle(0, 0, 0, 0);
            this.bkBmpDown.FaceStyleInterface.wfsImage.TransparentColor = System.Drawing.Color.Transparent;
            this.bkBmpDown.hwKey = System.Windows.Forms.Keys.Return;
            this.bkBmpDown.LineAlignment = System.Drawing.StringAlignment.Center;
            this.bkBmpDown.Location = new System.Drawing.Point(82, 59);
            this.bkBmpDown.Name = "bkBmpDown";
            this.bkBmpDown.Parent = this.wGridLabels1;
            this.bkBmpDown.Size = new System.Drawing.Size(92, 26);
            this.bkBmpDown.TabIndex = 2;
            this.bkBmpDown.Text = "Return";
            this.bkBmpDown.TextAlignment = System.Drawing.StringAlignment.Center;
            // 
            // bkBmpUp
            // 
            this.bkBmpUp.FaceStyleInterface.Reverse = false;
            this.bkBmpUp.FaceStyleInterface.wfsGradient.GradientColorTo = System.Drawing.SystemColors.ScrollBar;
            this.bkBmpUp.FaceStyleInterface.wfsGradient.GradientFillDirection = solneVo.Drawing.FillDirection.Horizontal;
            this.bkBmpUp.FaceStyleInterface.wfsGradient.GradientType = solneVo.Drawing.FillTypeEnum.Radial;
            this.bkBmpUp.FaceStyleInterface.wfsGradient.Reverse = false;
            this.bkBmpUp.FaceStyleInterface.wfsImage.AlphaBitmap = null;
            this.bkBmpUp.FaceStyleInterface.wfsImage.DstRect = new System.Drawing.Rectangle(0, 0, 0, 0);
            this.bkBmpUp.FaceStyleInterface.wfsImage.Image = null;
            this.bkBmpUp.FaceStyleInterface.wfsImage.ImageSizeMode = solneVo.Drawing.ImageSizeMode.CenterImage;
            this.bkBmpUp.FaceStyleInterface.wfsImage.Reverse = false;
            this.bkBmpUp.FaceStyleInterface.wfsImage.SrcRect = new System.Drawing.Rectangle(0, 0, 0, 0);
            this.bkBmpUp.FaceStyleInterface.wfsImage.TransparentColor = System.Drawing.Color.Transparent;
            this.bkBmpUp.hwKey = System.Windows.Forms.Keys.Return;
            this.bkBmpUp.LineAlignment = System.Drawing.StringAlignment.Center;
            this.bkBmpUp.Location = new System.Drawing.Point(82, 31);
            this.bkBmpUp.Name = "bkBmpUp";
            this.bkBmpUp.Parent = this.wGridLabels1;
            this.bkBmpUp.Size = new System.Drawing.Size(92, 26);
            this.bkBmpUp.TabIndex = 1;
            this.bkBmpUp.Text = "Return";
            this.bkBmpUp.TextAlignment = System.Drawing.StringAlignment.Center;
            // 
            // bkPlayStop
            // 
            this.bkPlayStop.FaceStyleInterface.Reverse = false;
            this.bkPlayStop.FaceStyleInterface.wfsGradient.GradientColorTo = System.Drawing.SystemColors.ScrollBar;
            this.bkPlayStop.FaceStyleInterface.wfsGradient.GradientFillDirection = solneVo.Drawing.FillDirection.Horizontal;
            this.bkPlayStop.FaceStyleInterface.wfsGradient.GradientType = solneVo.Drawing.FillTypeEnum.Radial;
            this.bkPlayStop.FaceStyleInterface.wfsGradient.Reverse = false;
            this.bkPlayStop.FaceStyleInterface.wfsImage.AlphaBitmap = null;
            this.bkPlayStop.FaceStyleInterface.wfsImage.DstRect = new System.Drawing.Rectangle(0, 0, 0, 0);
            this.bkPlayStop.FaceStyleInterface.wfsImage.Image = null;
            this.bkPlayStop.FaceStyleInterface.wfsImage.ImageSizeMode = solneVo.Drawing.ImageSizeMode.CenterImage;
            this.bkPlayStop.FaceStyleInterface.wfsImage.Reverse = false;
            this.bkPlayStop.FaceStyleInterface.wfsImage.SrcRect = new System.Drawing.Rectangle(0, 0, 0, 0);
            this.bkPlayStop.FaceStyleInterface.wfsImage.TransparentColor = System.Drawing.Color.Transparent;
            this.bkPlayStop.hwKey = System.Windows.Forms.Keys.Return;
            this.bkPlayStop.LineAlignment = System.Drawing.StringAlignment.Center;
            this.bkPlayStop.Location = new System.Drawing.Point(82, 3);
            this.bkPlayStop.Name = "bkPlayStop";
            this.bkPlayStop.Parent = this.wGridLabels1;
            this.bkPlayStop.Size = new System.Drawing.Size(92, 26);
            this.bkPlayStop.TabIndex = 0;
            this.bkPlayStop.Text = "Return";
            this.bkPlayStop.TextAlignment = System.Drawing.StringAlignment.Center;
            // 
            // ButtonsForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(176, 180);
            this.Controls.AddRange(new System.Windows.Forms.Control[] {
            this.wGridLabels1});
            this.Menu = this.mainMenu1;
            this.Name = "ButtonsForm";
            this.Text = "Options";
            this.wGridLabels1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// Cancel, or any result other than OK, leaves the settings untouched. The finally block
        /// disposes the dialog even if ShowDialog throws.
        /// </summary>
        public static System.Windows.Forms.DialogResult ShowDlg( DradelorSettings settings ) {
            ButtonsForm dlg = new ButtonsForm();
            try {
                // These settings replace the Return key that the designer code gives every button
                // as its default.
                dlg.bkPlayStop.hwKey = settings.hkPlayStop;
                dlg.bkBmpUp.hwKey    = settings.hkBpmUp;
                dlg.bkBmpDown.hwKey  = settings.hkBpmDown;
                dlg.bkNextPat.hwKey  = settings.hkPatternNext;
                dlg.bkPrevPat.hwKey  = settings.hkPatternPrev;

                DialogResult res = dlg.ShowDialog();
                if ( res == DialogResult.OK ) {
                    settings.hkPlayStop    = dlg.bkPlayStop.hwKey;
                    settings.hkBpmUp       = dlg.bkBmpUp.hwKey;
                    settings.hkBpmDown     = dlg.bkBmpDown.hwKey;
                    settings.hkPatternNext = dlg.bkNextPat.hwKey;
                    settings.hkPatternPrev = dlg.bkPrevPat.hwKey;
                    }
                return res;
                }
            finally {
                dlg.Dispose();
                }
            }

        public ButtonsForm() {
            InitializeComponent();
            }

        /// <summary>
        /// Setting DialogResult on a modal form closes it, and ShowDlg's ShowDialog call then
        /// returns this value.
        /// </summary>
        private void miDone_Click(object sender, EventArgs e) {
            DialogResult = DialogResult.OK;
            }

        private void miCancel_Click(object sender, EventArgs e) {
            DialogResult = DialogResult.Cancel;
            }
    } // End of Form - implementation only
} // End of namespace DRADELOR
