using System;
using System.Windows.Forms;
using System.IO;
using System.Collections;
using solneVo.OS;

namespace solneVo.Controls
{
	/// <summary>
	/// Comparer
	/// </summary>
	public class SimpleComparer : IComparer
	{
		/// <summary>
		/// Compares two objects
		/// </summary>
		/// <param name="x">x</param>
		/// <param name="y">y</param>
		/// <returns>result</returns>
		int IComparer.Compare( Object x, Object y )
		{
			// Folder and file names are ordered without regard to case.
			CaseInsensitiveComparer comparer = new CaseInsensitiveComparer() ; return( comparer.Compare( x, y ) );
		}
	}

	/// <summary>
	/// Contol to list and select directories
	/// </summary>
 	public class wListBoxFile : wListBox
	{
		public wListBoxFile() : base()
		{
			//Do Initializations
			currentDirectory = Path.DirectorySeparatorChar.ToString();
			// The constructor starts at the root separator with no remembered file and no filter.
			fileName = "";
			filter = "";
			
			this.ItemActivate			+= new EventHandler(this.FileListBox_ItemActivate);
			this.SelectedIndexChanged	+= new solneVo.Controls.EventHandlerSelectedIndexChanged(this.wListBoxFile_SelectedIndexChanged);
		}

		private void ChangeSelected()
		{
			try
			{
				ListBoxItem lbi = this[SelectedIndex];
				if (SelectedIsFolder)
				{
					// A separator is added only after a path longer than one character that lacks
					// one, so the root is not doubled: "\Temp" plus "Docs" gives "\Temp\Docs", "\"
					// plus "Docs" gives "\Docs".
					if (currentDirectory.Length > 1 && currentDirectory.Substring(currentDirectory.Length-1, 1)[0] != Path.DirectorySeparatorChar ) 
						currentDirectory+=(Path.DirectorySeparatorChar);

					currentDirectory+=lbi.Text ;
					RefreshList();
				}
			}
			catch(Exception e)
			{
				throw e;
			}
		}

		private void wListBoxFile_SelectedIndexChanged(object sender, EventArgsSelectedIndexChanged e)
		{
		}

		private void FileListBox_ItemActivate(object sender, EventArgs e)
		{
			// A file raises ItemSelected unless only folders may be picked; anything else is
			// handed to ChangeSelected, which enters folders only.
			if (SelectedIsFile && !onlyDirectory) 
			{
				if (itemSelected != null)
					itemSelected(this, e);
			}
			else
				ChangeSelected();
		}
		/// <summary>
		/// OnDoubleClick event Handler
		/// </summary>
		/// <param name="e">EventArgs</param>
		protected override void OnDoubleClick(EventArgs e)
		{
			// Double-click raises ItemSelected for any row, folders included.
			// Without the base call the MouseUp that ends the double-click found doubleClicked
			// unset and activated the row again, so a file raised ItemSelected twice; the flag is
			// set here, while the base's own activation (which enters folders) stays out.
			doubleClicked = true;
			if (itemSelected != null)
				itemSelected(this, e);
		}

		/// <summary>
		/// Select dirs only or files ?
		/// </summary>
		private bool onlyDirectory;
		public bool OnlyDirectory
		{
			get { return onlyDirectory; }
			set { onlyDirectory = value; }
		}


		/// <summary>
		/// Current directory (base)
		/// </summary>
		private string currentDirectory;
		public string CurrentDirectory
		{
			get { return currentDirectory; }
			set { currentDirectory = value; }
		}

		/// <summary>
		/// Last file name
		/// </summary>
		private string fileName;
		public string FileName
		{
			get 
			{ 
				try
				{
					string bs = "";
					// Joins the current directory and the selected row, e.g. "\Temp" and "a.txt"
					// give "\Temp\a.txt"; with no selection the exception yields "\".
					if (currentDirectory.Substring(currentDirectory.Length-1, 1)[0] != Path.DirectorySeparatorChar )
						bs = Path.DirectorySeparatorChar.ToString();
					return CurrentDirectory + bs + this[SelectedIndex].Text ; 
				}
				catch { return @"\"; }
			}
			set 
			{ 
				try
				{
					// Only the name part is kept, so RefreshList can reselect it. The directory
					// changes only when it exists, and errors are ignored.
					if (File.Exists(value))
						fileName = Path.GetFileName(value);
					else
						fileName = "";
					string _currentDirectory = Path.GetDirectoryName(value);
					if (Directory.Exists(_currentDirectory))
						CurrentDirectory = _currentDirectory;
				}
				catch {}
			}
		}
		/// <summary>
		/// Name of filter to file list
		/// </summary>
		private string filter;
		public string Filter
		{
			get { return filter; }
			set { filter = value; }
		}
		/// <summary>
		/// Item is selected
		/// </summary>
		private EventHandler	itemSelected	= null;
		/// <summary>
		/// Raised when a file is selected
		/// </summary>
		public event EventHandler ItemSelected
		{
			add { itemSelected += value; }
			remove { itemSelected -= value; }
		}

		public void RefreshList()
		{
			try
			{
				Cursor.Current = Cursors.WaitCursor;
				try
				{
					this.SuspendLayout();
					Clear();
					ListBoxItem lbi;
					
					// An empty directory shows a single root entry, marked as a folder.
					if (currentDirectory == "")
					{
						lbi = new ListBoxItem(@"\");
						lbi.ImageIndex = 0;
						Add(lbi);
					}
					else
					{
						// Folders are listed first, with image index 0.
						string[] dirs	= Directory.GetDirectories(currentDirectory);
						ArrayList dir	= new ArrayList(dirs.Length);
						for (int i =0; i< dirs.Length;i++)
							dir.Add(dirs[i]);
						dir.Sort(new solneVo.Controls.SimpleComparer() );

						foreach (string fi in dir )
						{
							lbi = new ListBoxItem(Path.GetFileName(fi));
							lbi.ImageIndex = 0;
							Add(lbi);
							selIndex = 0;
						}
					
						// Files are merged in and sorted again. IndexOf skips names already
						// present, so the folders added above are not repeated and files follow
						// them with image index 1.
						if (!onlyDirectory)
							dir.AddRange(DirectoryEx.GetFiles(currentDirectory, filter, SearchOption.TopDirectoryOnly));
						dir.Sort(new solneVo.Controls.SimpleComparer() );
						foreach (string f in dir )
						{
							string s = Path.GetFileName(f);
							if (this.IndexOf(s) == -1)
							{
								lbi = new ListBoxItem(s);
								lbi.ImageIndex = 1;
								Add(lbi);
							}
						}
						// The remembered file is reselected when found; without a remembered file
						// the first row is selected, and -1 when the list is empty.
						if (Count > 0)
							if (fileName != "")
							{
								bool failed = true;
								for (int i = 0; i < Count; i++)
								{
									ListBoxItem lb = this[i];
									if (lb.Text == fileName)
									{
										SelectedIndex = i;
										failed = false;
										break;
									}
								}
								if (failed)  selIndex = 0;
							}
							else
								SelectedIndex = 0;
						else
							SelectedIndex = -1;
					}
					this.ResumeLayout();
					this.Focus();
				}
				finally
				{
					Cursor.Current = Cursors.Default;
				}
			}
			catch(Exception e)
			{
				throw e;
			}
		}
		/// <summary>
		/// Up in dicetory tree
		/// </summary>
		public void UpDirectory()
		{
			// Cuts after the last separator before the final character: "\Temp\Docs" gives
			// "\Temp\", "\Temp\" gives "\", and "\" gives "", which RefreshList shows as the root
			// entry. Up from "" stays there.
			if (currentDirectory != "")
				currentDirectory=(currentDirectory.Substring(0,currentDirectory.Substring(0, currentDirectory.Length-1).LastIndexOf(Path.DirectorySeparatorChar)+1));
			RefreshList();
		}

		/// <summary>
		/// true - if selected string is folder
		/// </summary>
		public bool SelectedIsFolder
		{
			get 
			{ 
				// Folder or file is known only from the image index set in RefreshList: 0 is
				// folder, 1 is file.
				if (SelectedIndex == -1) return false;
				return this[SelectedIndex].ImageIndex == 0;
			}
		} 

		/// <summary>
		/// true - if selected string is file
		/// </summary>
		public bool SelectedIsFile
		{
			get 
			{ 
				if (SelectedIndex == -1) return false;
				return this[SelectedIndex].ImageIndex == 1;
			}
		} 
	}
}
