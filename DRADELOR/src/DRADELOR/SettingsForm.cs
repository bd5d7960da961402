/*
 * Shows a modal dialog that edits a pattern's name, track length, ticks per beat and volume.
 * ShowDlg loads the PatternItem into the controls, remembers the starting name, and writes the
 * values back only on OK. The Done handler refuses to close when the typed name belongs to another
 * pattern found by Patterns.GetByName.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using solneVo.Controls;
using solneVo.Dialogs;

namespace DRADELOR
{
	public class SettingsForm : wDialogForm
	{
		private System.ComponentModel.IContainer components;

		#region Windows Form Designer generated code
		/// <summary>
		/// Required by the Forms designer
		/// </summary>
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.MenuItem miDone;
		private System.Windows.Forms.MenuItem miCancel;
		private wValueControl vcLength;
		private wGridLabels wGridLabels1;
		private solneVo.Controls.wSlider slVolume;
		private wValueControl vcTicksPerBeat;
		private wTextBox txName;
		#endregion

		public static DialogResult ShowDlg(PatternItem settings, bool editMode)
		{
			using (SettingsForm frm = new SettingsForm())
			{
				frm.EditMode = editMode;
				frm.txName.Text = settings.Name;
				frm.vcLength.Value = settings.TrackLength;
				frm.vcTicksPerBeat.Value = settings.TicksPerBeat;
				// Volume is stored as uint; the slider is configured for 0 to 100, so the value
				// cast back on OK is non-negative.
				frm.slVolume.Value = (int) settings.Volume;
				// IdName keeps the name the pattern had on entry, so the Done handler can tell a
				// rename from an unchanged name.
				frm.IdName = settings.Name;

				DialogResult dr = frm.ShowDialog();

				if (dr == DialogResult.OK)
				{
					settings.Name = frm.txName.Text;
					settings.TrackLength = frm.vcLength.Value;
					settings.TicksPerBeat = frm.vcTicksPerBeat.Value;
					settings.Volume = (uint) frm.slVolume.Value;
				}

				return dr;
			}
		}

		public SettingsForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Chooses which duplicate-name rule the Done handler applies.
		/// </summary>
		private bool editMode;

		public bool EditMode
		{
			get { return editMode; }
			set { editMode = value; }
		}

		private string idName;

		public string IdName
		{
			get { return idName; }
			set { idName = value; }
		}

		private void miDone_Click(object sender, EventArgs e)
		{
			// In edit mode a match only counts when the name was changed, since the unchanged name
			// finds the pattern itself; otherwise any existing match blocks. Editing "Rock" and
			// keeping "Rock" passes, while renaming it to an existing "Funk" shows the message.
			if (EditMode && IdName != txName.Text &&
				Patterns.GetByName(txName.Text) != null
				||
				!EditMode && Patterns.GetByName(txName.Text) != null)
			{
				MessageBox.Show("Pattern with name '" + txName.Text + "' already exist.");
				// Returning without setting DialogResult leaves the dialog open so another name
				// can be entered.
				return;
			}

			DialogResult = DialogResult.OK;
		}

		private void miCancel_Click(object sender, EventArgs e)
		{
			// Closes the dialog with Cancel, so ShowDlg leaves the pattern unchanged.
			DialogResult = DialogResult.Cancel;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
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
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.miDone = new System.Windows.Forms.MenuItem();
			this.miCancel = new System.Windows.Forms.MenuItem();
			this.vcLength = new solneVo.Controls.wValueControl();
			this.wGridLabels1 = new solneVo.Controls.wGridLabels();
			this.txName = new solneVo.Controls.wTextBox();
			this.slVolume = new solneVo.Controls.wSlider();
			this.vcTicksPerBeat = new solneVo.Controls.wValueControl();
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
			// vcLength
			// 
			this.vcLength.Location = new System.Drawing.Point(84, 36);
			this.vcLength.Mask = "";
			this.vcLength.MaxValue = 48;
			this.vcLength.MinValue = 2;
			this.vcLength.Name = "vcLength";
			this.vcLength.Parent = this.wGridLabels1;
			this.vcLength.Size = new System.Drawing.Size(90, 32);
			this.vcLength.Step = 1;
			this.vcLength.TabIndex = 1;
			this.vcLength.Text = "16";
			this.vcLength.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.vcLength.Value = 16;
			// 
			// wGridLabels1
			// 
			this.wGridLabels1.Controls.Add(this.txName);
			this.wGridLabels1.Controls.Add(this.slVolume);
			this.wGridLabels1.Controls.Add(this.vcTicksPerBeat);
			this.wGridLabels1.Controls.Add(this.vcLength);
			this.wGridLabels1.Dock = System.Windows.Forms.DockStyle.Top;
			this.wGridLabels1.HorizontalSpace = 2;
			this.wGridLabels1.ItemSize = 32;
			this.wGridLabels1.Location = new System.Drawing.Point(0, 0);
			this.wGridLabels1.Name = "wGridLabels1";
			this.wGridLabels1.Orientation = solneVo.Controls.OrientationEnum.Vertical;
			this.wGridLabels1.Parent = this;
			this.wGridLabels1.Size = new System.Drawing.Size(176, 144);
			this.wGridLabels1.Stretch = true;
			this.wGridLabels1.TabIndex = 0;
			this.wGridLabels1.Text = "Name,Length,TickPerBeats,Volume";
			this.wGridLabels1.VerticalSpace = 2;
			// 
			// txName
			// 
			this.txName.InputMode = solneVo.Controls.InputMode.Text;
			this.txName.LineAlignment = System.Drawing.StringAlignment.Center;
			this.txName.Location = new System.Drawing.Point(84, 2);
			this.txName.Name = "txName";
			this.txName.Parent = this.wGridLabels1;
			this.txName.Size = new System.Drawing.Size(90, 32);
			this.txName.TabIndex = 0;
			this.txName.TextAlignment = System.Drawing.StringAlignment.Near;
			// 
			// slVolume
			// 
			this.slVolume.GradientColor = System.Drawing.SystemColors.ScrollBar;
			this.slVolume.Location = new System.Drawing.Point(84, 104);
			this.slVolume.Mask = "";
			this.slVolume.MaxValue = 100;
			this.slVolume.MinValue = 0;
			this.slVolume.Name = "slVolume";
			this.slVolume.Orientation = solneVo.Controls.OrientationEnum.Horizontal;
			this.slVolume.Parent = this.wGridLabels1;
			this.slVolume.Size = new System.Drawing.Size(90, 32);
			this.slVolume.Step = 1;
			this.slVolume.TabIndex = 4;
			this.slVolume.Text = "80";
			this.slVolume.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.slVolume.Value = 80;
			// 
			// vcTicksPerBeat
			// 
			this.vcTicksPerBeat.Location = new System.Drawing.Point(84, 70);
			this.vcTicksPerBeat.Mask = "";
			this.vcTicksPerBeat.MaxValue = 48;
			this.vcTicksPerBeat.MinValue = 2;
			this.vcTicksPerBeat.Name = "vcTicksPerBeat";
			this.vcTicksPerBeat.Parent = this.wGridLabels1;
			this.vcTicksPerBeat.Size = new System.Drawing.Size(90, 32);
			this.vcTicksPerBeat.Step = 1;
			this.vcTicksPerBeat.TabIndex = 2;
			this.vcTicksPerBeat.Text = "4";
			this.vcTicksPerBeat.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.vcTicksPerBeat.Value = 4;
			// 
			// SettingsForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size(176, 180);
			this.Controls.Add(this.wGridLabels1);
			this.Menu = this.mainMenu1;
			this.Name = "SettingsForm";
			this.Text = "Settings";
			this.wGridLabels1.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion
	}
}
