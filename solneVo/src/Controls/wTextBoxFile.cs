using System;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using solneVo;
using solneVo.Dialogs;


namespace solneVo.Controls
{
	/// <summary>
	/// TextBox with Folder button to File name selection
	/// </summary>
	public class wTextBoxFile : solneVo.Controls.wTextBoxBtn
	{
		/// <summary>
		/// Default constructor
		/// </summary>
		public wTextBoxFile() : base()
		{
			TextAlignment = StringAlignment.Near;
		}
		/// <summary>
		/// Shows the file dialog on button click
		/// </summary>
		/// <param name="sender">Sender</param>
		/// <param name="e">EventArgs</param>
		protected override void OnButtonClick(object sender, EventArgs e)
		{
			base.OnButtonClick (sender, e);
			// The current text is the starting name. Cancel returns it unchanged, so the
			// comparison keeps FileNameChanged from firing.
			string temp = wFileDialog.ShowDlg(Text, Filter, OnlyDirectory);
			if (Text != temp)
				FileName = temp; 
		}
		/// <summary>
		/// Raises FileNameChanged
		/// </summary>
		/// <param name="sender">Sender</param>
		/// <param name="e">EventArgs</param>
		protected virtual void OnFileNameChanged(object sender, EventArgs e)
		{
			if (FileNameChanged != null)
				FileNameChanged(sender, e);
		}
		/// <summary>
		/// Track match name of filter 
		/// </summary>
		private string filter;
		public string Filter
		{
			get { return filter; }
			set { filter = value; }
		}

		/// <summary>
		/// Select directories only
		/// </summary>
		private bool onlyDirectory;
		public bool OnlyDirectory
		{
			get { return onlyDirectory; }
			set { onlyDirectory = value; }
		}
		/// <summary>
		/// Represents Dir+FileName
		/// </summary>
		public string FileName
		{
			get {return Text;}
			set	
			{
				// Setting FileName always raises FileNameChanged, even for the same value; setting
				// Text directly does not.
				Text = value;
				OnFileNameChanged(this, new EventArgs());
			}
		}
		/// <summary>
		/// File name changed
		/// </summary>
		public event EventHandler			FileNameChanged = null;

	}
}
