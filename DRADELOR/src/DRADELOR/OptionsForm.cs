/*
 * Shows a modal dialog that edits the display and notification options held in a DradelorSettings
 * object. ShowDlg copies the settings into the color boxes and switches, shows the form, and
 * copies the values back only when the dialog ends with OK. The Done and Cancel menu items, wired
 * in InitializeComponent, set that result.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using solneVo.Controls;
using solneVo.Dialogs;

namespace DRADELOR
{
	/// <summary>
	/// Summary description for OptionsForm.
	/// </summary>
	public class OptionsForm : wDialogForm
	{
		private System.ComponentModel.IContainer components;

		#region Windows Form Designer generated code
		/// <summary>
		/// Required by the Forms designer
		/// </summary>
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.MenuItem miDone;
		private System.Windows.Forms.MenuItem miCancel;
		private wGridLabels wGridLabels1;
		private wColorBox cbForeground;
		private wColorBox cbBackground;
		private wSwitch swSoundName;
		private wColorBox cbMenu;
		private wSwitch swVibrate;
		private wSwitch swLed;
		#endregion

		/// <summary>
		/// Returns the dialog result; on any result other than OK the passed settings are left as
		/// they were.
		/// </summary>
		public static DialogResult ShowDlg(DradelorSettings settings)
		{
			using (OptionsForm frm = new OptionsForm())
			{
				frm.cbBackground.Color = settings.Background;
				frm.cbForeground.Color = settings.Foreground;
				frm.swSoundName.Value = settings.ShowSoundName;
				frm.cbMenu.Color = settings.MenuColor;
				frm.swVibrate.Value = settings.Vibrate;
				frm.swLed.Value = settings.Led;

				// The controls are read back inside the using block, before the form is disposed.
				DialogResult dr = frm.ShowDialog();

				if (dr == DialogResult.OK)
				{
					settings.Background = frm.cbBackground.Color;
					settings.Foreground = frm.cbForeground.Color;
					settings.ShowSoundName = frm.swSoundName.Value;
					settings.MenuColor = frm.cbMenu.Color;
					settings.Vibrate = frm.swVibrate.Value;
					settings.Led = frm.swLed.Value;
				}

				return dr;
			}
		}

		public OptionsForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		private void miDone_Click(object sender, EventArgs e)
		{
			// Setting DialogResult on a modal form closes it and makes ShowDialog return this
			// value.
			DialogResult = DialogResult.OK;
		}

		private void miCancel_Click(object sender, EventArgs e)
		{
			// Closes the dialog with Cancel, so ShowDlg copies nothing back into the settings.
			DialogResult = DialogResult.Cancel;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// components is disposed only on an explicit Dispose call, not from the finalizer
			// path.
			if (disposing)
			{
				if (components != null)
				{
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
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OptionsForm));
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.miDone = new System.Windows.Forms.MenuItem();
			this.miCancel = new System.Windows.Forms.MenuItem();
			this.wGridLabels1 = new solneVo.Controls.wGridLabels();
			this.swLed = new solneVo.Controls.wSwitch();
			this.swVibrate = new solneVo.Controls.wSwitch();
			this.cbMenu = new solneVo.Controls.wColorBox();
			this.swSoundName = new solneVo.Controls.wSwitch();
			this.cbForeground = new solneVo.Controls.wColorBox();
			this.cbBackground = new solneVo.Controls.wColorBox();
			this.wGridLabels1.SuspendLayout();
			this.SuspendLayout();
			// 
			// mainMenu1
			// 
			this.mainMenu1.MenuItems.Add(this.miDone);
			this.mainMenu1.MenuItems.Add(this.miCancel);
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
			this.wGridLabels1.Controls.Add(this.swLed);
			this.wGridLabels1.Controls.Add(this.swVibrate);
			this.wGridLabels1.Controls.Add(this.cbMenu);
			this.wGridLabels1.Controls.Add(this.swSoundName);
			this.wGridLabels1.Controls.Add(this.cbForeground);
			this.wGridLabels1.Controls.Add(this.cbBackground);
			this.wGridLabels1.Dock = System.Windows.Forms.DockStyle.Top;
			this.wGridLabels1.HorizontalSpace = 1;
			this.wGridLabels1.ItemSize = 28;
			this.wGridLabels1.Location = new System.Drawing.Point(0, 0);
			this.wGridLabels1.Name = "wGridLabels1";
			this.wGridLabels1.Orientation = solneVo.Controls.OrientationEnum.Vertical;
			this.wGridLabels1.Parent = this;
			this.wGridLabels1.Size = new System.Drawing.Size(176, 180);
			this.wGridLabels1.Stretch = true;
			this.wGridLabels1.TabIndex = 0;
			this.wGridLabels1.Text = "Menu,Background,Foreground,Sound name,Vibrate,LED";
			this.wGridLabels1.VerticalSpace = 1;
			// 
			// swLed
			// 
			this.swLed.Location = new System.Drawing.Point(81, 146);
			this.swLed.Name = "swLed";
			this.swLed.Parent = this.wGridLabels1;
			this.swLed.Size = new System.Drawing.Size(94, 28);
			this.swLed.TabIndex = 5;
			this.swLed.Text = "swLED";
			this.swLed.TextOff = "Off";
			this.swLed.TextOn = "On";
			this.swLed.Value = false;
			// 
			// swVibrate
			// 
			this.swVibrate.Location = new System.Drawing.Point(81, 117);
			this.swVibrate.Name = "swVibrate";
			this.swVibrate.Parent = this.wGridLabels1;
			this.swVibrate.Size = new System.Drawing.Size(94, 28);
			this.swVibrate.TabIndex = 4;
			this.swVibrate.Text = "swLED";
			this.swVibrate.TextOff = "Off";
			this.swVibrate.TextOn = "On";
			this.swVibrate.Value = false;
			// 
			// cbMenu
			// 
			this.cbMenu.Access = solneVo.Controls.wControlAccess.ReadOnly;
			this.cbMenu.Color = System.Drawing.SystemColors.Control;
			this.cbMenu.Lines = resources.GetString("cbMenu.Lines");
			this.cbMenu.Location = new System.Drawing.Point(81, 1);
			this.cbMenu.Loop = true;
			this.cbMenu.Name = "cbMenu";
			this.cbMenu.Parent = this.wGridLabels1;
			this.cbMenu.SelectedIndex = 0;
			this.cbMenu.Size = new System.Drawing.Size(94, 28);
			this.cbMenu.TabIndex = 0;
			this.cbMenu.Text = "Transparent";
			this.cbMenu.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			// 
			// swSoundName
			// 
			this.swSoundName.Location = new System.Drawing.Point(81, 88);
			this.swSoundName.Name = "swSoundName";
			this.swSoundName.Parent = this.wGridLabels1;
			this.swSoundName.Size = new System.Drawing.Size(94, 28);
			this.swSoundName.TabIndex = 3;
			this.swSoundName.Text = "wSwitch1";
			this.swSoundName.TextOff = "Hide";
			this.swSoundName.TextOn = "Show";
			this.swSoundName.Value = false;
			// 
			// cbForeground
			// 
			this.cbForeground.Access = solneVo.Controls.wControlAccess.ReadOnly;
			this.cbForeground.Color = System.Drawing.SystemColors.Control;
			this.cbForeground.Lines = resources.GetString("cbForeground.Lines");
			this.cbForeground.Location = new System.Drawing.Point(81, 59);
			this.cbForeground.Loop = true;
			this.cbForeground.Name = "cbForeground";
			this.cbForeground.Parent = this.wGridLabels1;
			this.cbForeground.SelectedIndex = 0;
			this.cbForeground.Size = new System.Drawing.Size(94, 28);
			this.cbForeground.TabIndex = 2;
			this.cbForeground.Text = "Transparent";
			this.cbForeground.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			// 
			// cbBackground
			// 
			this.cbBackground.Access = solneVo.Controls.wControlAccess.ReadOnly;
			this.cbBackground.Color = System.Drawing.SystemColors.Control;
			this.cbBackground.Lines = resources.GetString("cbBackground.Lines");
			this.cbBackground.Location = new System.Drawing.Point(81, 30);
			this.cbBackground.Loop = true;
			this.cbBackground.Name = "cbBackground";
			this.cbBackground.Parent = this.wGridLabels1;
			this.cbBackground.SelectedIndex = 0;
			this.cbBackground.Size = new System.Drawing.Size(94, 28);
			this.cbBackground.TabIndex = 1;
			this.cbBackground.Text = "Transparent";
			this.cbBackground.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			// 
			// OptionsForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size(176, 180);
			this.Controls.Add(this.wGridLabels1);
			this.Menu = this.mainMenu1;
			this.Name = "OptionsForm";
			this.Text = "Options";
			this.wGridLabels1.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion
	}
}
