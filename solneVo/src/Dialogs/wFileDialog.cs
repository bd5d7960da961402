using System;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using solneVo.Controls;
using solneVo.OS;
using solneVo.Drawing;

namespace solneVo.Dialogs
{
	/// <summary>
	/// View of Select folder or file dialog
	/// </summary>
	public class wFileDialog : wDialogForm
	{
		/// <summary>
		/// Menu
		/// </summary>
		private System.Windows.Forms.MainMenu mainMenu;
		/// <summary>
		/// Menu Item "Up"
		/// </summary>
		private System.Windows.Forms.MenuItem miUp;
		/// <summary>
		/// Menu Item "Cancel"
		/// </summary>
		private System.Windows.Forms.MenuItem miCancel;
		/// <summary>
		/// Menu Item "Menu"
		/// </summary>
		private System.Windows.Forms.MenuItem miMenu;
		/// <summary>
		/// Menu Item "Select"
		/// </summary>
		private System.Windows.Forms.MenuItem miSelect;
		/// <summary>
		/// Current Directory
		/// </summary>
		private wLabelGrd lbPath;
		/// <summary>
		/// My custom menu
		/// </summary>
		wMenu menu;
        /// <summary>
        /// Image 0 is the folder icon and image 1 the file icon; wListBoxFile tells folders from
        /// files by these indexes, so the order matters.
        /// </summary>
        private System.Windows.Forms.ImageList imageList;
		/// <summary>
		/// File list
		/// </summary>
		protected wListBoxFile fileListBox;

		/// <summary>
		/// Shows Dialog of File list
		/// </summary>
		public static string ShowDlg()
		{
			// The shorter overloads use no filter and allow files.
			return ShowDlg("");
		}
		/// <summary>
		/// Shows Dialog of File list
		/// </summary>
		/// <param name="fileName">filename by default</param>
		public static string ShowDlg(string fileName)
		{
			return ShowDlg(fileName, "", false);
		}
		/// <summary>
		/// Shows Dialog of File list
		/// </summary>
		/// <param name="fileName">filename by default</param>
		/// <param name="filter">Filename filter</param>
		public static string ShowDlg(string fileName, string filter)
		{
			return ShowDlg(fileName, filter, false);
		}
		/// <summary>
		/// Shows Dialog of File list
		/// </summary>
		/// <param name="fileName">filename by default</param>
		/// <param name="filter">Filename filter</param>
		/// <param name="onlyDir">Enables only directories</param>
		public static string ShowDlg(string fileName, string filter, bool onlyDir)
		{
			// RefreshList restores the default cursor when it finishes.
			Cursor.Current = Cursors.WaitCursor;
			wFileDialog fd = new wFileDialog();
			try
			{
				fd.fileListBox.OnlyDirectory	= onlyDir;
				fd.fileListBox.Filter			= filter;
				// FileName is set before RefreshList so the list opens in its folder with the file
				// selected.
				fd.fileListBox.FileName			= fileName;
				fd.fileListBox.RefreshList();
				fd.lbPath.Text					= fd.fileListBox.CurrentDirectory;
				// On cancel the given name comes back unchanged; on OK the full path of the
				// selected row, which may be a folder.
				if (fd.ShowDialog() == DialogResult.OK) 
					fileName = fd.fileListBox.FileName;
				return fileName;
			}
			finally
			{
				// The form is disposed even when showing it throws.
				fd.Dispose();
			}
		}

		public wFileDialog() : base()
		{
			InitializeComponent();
			fileListBox.Focus();
			lbPath.Border.Edge = true;
			// The custom menu is active only when the classic menu is off.
			menu.SetActive(!wControls.ClassicMenu);
		}

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(wFileDialog));
			this.mainMenu = new System.Windows.Forms.MainMenu();
			this.miUp = new System.Windows.Forms.MenuItem();
			this.miMenu = new System.Windows.Forms.MenuItem();
			this.miSelect = new System.Windows.Forms.MenuItem();
			this.miCancel = new System.Windows.Forms.MenuItem();
			this.imageList = new System.Windows.Forms.ImageList();
			this.lbPath = new solneVo.Controls.wLabelGrd();
			this.fileListBox = new solneVo.Controls.wListBoxFile();
			this.menu = new solneVo.Controls.wMenu();
			this.SuspendLayout();
			// 
			// mainMenu
			// 
			this.mainMenu.MenuItems.Add(this.miUp);
			this.mainMenu.MenuItems.Add(this.miMenu);
			// 
			// miUp
			// 
			this.miUp.Text = "Up";
			this.miUp.Click += new System.EventHandler(this.miUp_Click);
			// 
			// miMenu
			// 
			this.miMenu.MenuItems.Add(this.miSelect);
			this.miMenu.MenuItems.Add(this.miCancel);
			this.miMenu.Text = "Menu";
			// 
			// miSelect
			// 
			this.miSelect.Text = "Select";
			this.miSelect.Click += new System.EventHandler(this.miSelect_Click);
			// 
			// miCancel
			// 
			this.miCancel.Text = "Cancel";
			this.miCancel.Click += new System.EventHandler(this.miCancel_Click);
			// 
			// imageList
			// 
			this.imageList.ImageSize  = new Size(24,24);
			this.imageList.Images.Clear();
            this.imageList.Images.Add((System.Drawing.Icon)(resources.GetObject("resource")));
            this.imageList.Images.Add((System.Drawing.Icon)(resources.GetObject("resource1")));
			// 
			// lbPath
			// 
            this.lbPath.Dock = System.Windows.Forms.DockStyle.Top;
            this.lbPath.Enabled = false;
            this.lbPath.FillType = solneVo.Drawing.FillTypeEnum.GradientLabel;
            this.lbPath.Font = new System.Drawing.Font("Tahoma", 7F, System.Drawing.FontStyle.Regular);
            this.lbPath.LineAlignment = System.Drawing.StringAlignment.Center;
            this.lbPath.Location = new System.Drawing.Point(0, 0);
            this.lbPath.Name = "lbPath";
            this.lbPath.Parent = this;
            this.lbPath.Size = new System.Drawing.Size(176, 18);
            this.lbPath.TabIndex = 0;
            this.lbPath.TabStop = false;
            this.lbPath.TextAlignment = System.Drawing.StringAlignment.Near;
            // 
            // fileListBox
            // 
            this.fileListBox.BackgroundImageColor = System.Drawing.Color.Transparent;
            this.fileListBox.CurrentDirectory = "\\";
            this.fileListBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.fileListBox.DrawLine = false;
            this.fileListBox.EmptyListText = "< empty list >";
            this.fileListBox.FileName = "\\";
            this.fileListBox.Filter = "";
            this.fileListBox.ImageList = this.imageList;
            this.fileListBox.Location = new System.Drawing.Point(0, 18);
            this.fileListBox.Name = "fileListBox";
            this.fileListBox.OnlyDirectory = false;
            this.fileListBox.Parent = this;
            this.fileListBox.RoundScrool = true;
            this.fileListBox.SelectedIndex = -1;
            this.fileListBox.SelectedItem = null;
            this.fileListBox.Size = new System.Drawing.Size(176, 162);
            this.fileListBox.TabIndex = 1;
            this.fileListBox.ItemSelected += new System.EventHandler(this.miSelect_Click);
            this.fileListBox.SelectedIndexChanged += new solneVo.Controls.EventHandlerSelectedIndexChanged(this.fileListBox_SelectedIndexChanged);
			// 
			// menu
			// 
			menu.Parent = this;
			menu.Visible = true;
			// 
			// FileDialog
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(176, 180);
			this.Controls.Add(this.fileListBox);
			this.Controls.Add(this.lbPath);
			// Controls.Add leaves a child that Parent already added in its place under Mono (.NET
			// sends it to the back), so the path label is sent back here to be docked first.
			this.lbPath.SendToBack();
            this.Menu = this.mainMenu;
			this.Name = "wFileDialog";
			this.Text = "Select File";
			this.ResumeLayout(false);
		}
		/// <summary>
		/// Update Path Label to the current directory
		/// </summary>
		private void RefreshPath()
		{
			lbPath.Text = fileListBox.CurrentDirectory;
		}
		/// <summary>
		/// Up In directory tree
		/// </summary>
		/// <param name="sender">sender</param>
		/// <param name="e">EventArgs</param>
		private void miUp_Click(object sender, EventArgs e)
		{
			// The label is refreshed afterwards because UpDirectory changes only the list.
			fileListBox.UpDirectory();
			RefreshPath();
		}
		/// <summary>
		/// Exit with Selecting
		/// </summary>
		/// <param name="sender">MenuItem</param>
		/// <param name="e">EventArgs</param>
		private void miSelect_Click(object sender, EventArgs e)
		{
			// Setting DialogResult closes the modal form; ItemSelected on the list is wired here
			// too.
			DialogResult = DialogResult.OK;
		}
		/// <summary>
		/// Exit Without Selecting
		/// </summary>
		/// <param name="sender">MenuItem</param>
		/// <param name="e">EventArgs</param>
		private void miCancel_Click(object sender, EventArgs e)
		{
			DialogResult = DialogResult.Cancel;
		}
		/// <summary>
		/// Update the path label when the selection changes
		/// </summary>
		/// <param name="sender">wListBoxFile</param>
		/// <param name="e">EventArgs</param>
		private void fileListBox_SelectedIndexChanged(object sender, EventArgsSelectedIndexChanged e)
		{
			// Keeps the path label in step with folder changes made in the list.
			RefreshPath();
		}
	}
}
