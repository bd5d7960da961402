using System;
using System.Windows.Forms;
using System.Drawing;
namespace solneVo.Controls
{
	/// <summary>
	/// wListBox , that allows editing of items in list
	/// </summary>
 	public  class wListBoxEdit : wListBox
	{
		#region private vars
		/// <summary>
		/// Editing Textbox
		/// </summary>
		private System.Windows.Forms.TextBox m_TextBox;
		#endregion

		/// <summary>
		/// Default Constuctor
		/// </summary>
		public wListBoxEdit() : base()
		{
			// Activating a row (tap or Enter) opens the in-place editor on the selected item.
			InitializeComponent();
			this.ItemActivate += new EventHandler(this.EditableListBox_ItemActivate);
		}
		
		private void EditableListBox_ItemActivate(object sender, EventArgs e)
		{
			if (SelectedIndex != -1)
				EditLine(SelectedIndex);
		}
		private void InitializeComponent()
		{
			// Create the TextBox we will use for editing
			m_TextBox = new TextBox();
			m_TextBox.Visible = false;
			m_TextBox.Enabled = false;
			m_TextBox.KeyPress	+=new KeyPressEventHandler(this.m_TextBox_KeyPress);
			m_TextBox.LostFocus +=new EventHandler(this.m_TextBox_LostFocus);
			m_TextBox.Font = Font;
			m_TextBox.BackColor = System.Drawing.SystemColors.Info;
			m_TextBox.Parent = this;
		}

		/// <summary>
		/// Leaving the editor commits its text, so tapping elsewhere keeps the edit instead of
		/// discarding it.
		/// </summary>
		private void m_TextBox_LostFocus(object sender, EventArgs e)
		{
			TextToLine();
		}

		/// <summary>
		/// TextBox event Handler
		/// </summary>
		/// <param name="sender">TextBox</param>
		/// <param name="e">KeyPressEventArgs</param>
		protected void m_TextBox_KeyPress(object sender, KeyPressEventArgs e)
		{
			// Enter commits the edit and returns focus to the list; Handled keeps the carriage
			// return out of the text.
			if (e.KeyChar == '\r')
			{
				e.Handled = true;
				TextToLine();
				this.Focus();
			}
		}
		/// <summary>
		/// Copy text from Editing Text Box in line
		/// </summary>
		private void TextToLine()
		{
			// With no selection nothing is copied and the editor stays shown.
			if (SelectedIndex != -1)
			{
				this[SelectedIndex].Text = m_TextBox.Text;
				m_TextBox.Visible = false;
				m_TextBox.Enabled = false;
			}
		}

		/// <summary>
		/// OnDrawItem event Handler
		/// </summary>
		/// <param name="sender">object</param>
		/// <param name="e">DrawItemEventArgs</param>
		protected override void OnDrawItem(object sender, DrawItemEventArgs e)
		{
			base.OnDrawItem (sender, e);
			// The editor takes the bounds of the selected row each time it is drawn, so it
			// overlays the row being edited.
			if (e.State == DrawItemState.Selected)
				m_TextBox.Bounds = e.Bounds;
		}

		private EventHandler editItemHandler	= null;
		protected virtual void OnEditItem(object sender, EditItemEventArgs e)
		{
			if (editItemHandler != null)
				editItemHandler(sender, e);
		}

		/// <summary>
		/// Read / Write mode of list
		/// </summary>
		bool ro = false;
		public bool ReadOnly
		{
			get { return ro; }
			set { ro = value; }
		}
		/// <summary>
		/// Editing of an item starts
		/// </summary>
		public event EventHandler EditItem
		{
			add { editItemHandler += value; }
			remove { editItemHandler -= value; }
		}

		/// <summary>
		/// Editing item by certain index
		/// </summary>
		public void EditLine(int itemIndex)
		{
			// Create the event args
			OnEditItem(this, new EditItemEventArgs(itemIndex));

			// EditItem is raised even in read-only mode; only the editor is held back.
			if (!ReadOnly)
			{
                m_TextBox.Text = this[itemIndex].Text;
                m_TextBox.Enabled = true;
                m_TextBox.Visible = true;
                m_TextBox.Focus();
			}

		}
	}

	#region EditItemEventArgs

	public class EditItemEventArgs : EventArgs
	{
		/// <summary>
		/// Id of item of ListBox
		/// </summary>
		private int selectedIndex;
		/// <summary>
		/// The default constructor
		/// </summary>
		public EditItemEventArgs(int index) : base()
		{
			SelectedIndex = index;
		}
		/// <summary>
		/// Index of the edited item
		/// </summary>
		public int SelectedIndex { get { return selectedIndex; } set { selectedIndex = value; } }

	}
	#endregion
}
