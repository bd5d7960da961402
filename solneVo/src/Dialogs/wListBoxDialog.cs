/*
 * Shows a modal list of strings that can be viewed, edited, added to or removed from, depending on
 * a wControlAccess level. The static ShowDlg overloads narrow down to the one that builds the
 * dialog, fills MainCtrl, shows it and copies the edited items back on OK. Access enables the menu
 * items and read-only mode, and the menu popup then refines Edit and Remove by the current
 * selection. One overload reads the strings from a text file line by line and writes them back
 * after the dialog. In read-only mode, activating an item can close the dialog with
 * ItemActivateResult.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using solneVo.Controls;
using System.IO;

namespace solneVo.Dialogs
{
    public class wListBoxDialog : wDialogForm
    {
        /// <summary>
        /// Необходимая переменная конструктора.
        /// </summary>
        private System.ComponentModel.IContainer components;

        public wMenu MenuEx;
        public System.Windows.Forms.MainMenu MainMenu;
        private wControlAccess access;

        protected System.Windows.Forms.MenuItem miDone;
        protected System.Windows.Forms.MenuItem miMenu;
        protected System.Windows.Forms.MenuItem miNew;
        protected System.Windows.Forms.MenuItem miEdit;
        protected System.Windows.Forms.MenuItem miRemove;
        protected System.Windows.Forms.MenuItem miCancel;
        public solneVo.Controls.wListBoxEdit MainCtrl;

        private bool autoSelectedItemActivate;
        /// <summary>
        /// A missing file starts an empty list. Unless access is ReadOnly, the file is rewritten
        /// afterwards whatever the dialog result was. After Cancel the list is unchanged, so the
        /// same lines are written back.
        /// </summary>
        public static DialogResult ShowDlg(string txtFileName, string title, wControlAccess access)
        {
            List<string> lst = new List<string>();
            if (File.Exists(txtFileName))
            {
                using (StreamReader sr = new StreamReader(txtFileName))
                {
                    string line;
                    while ((line = sr.ReadLine()) != null)
                    {
                        lst.Add(line);
                    }
                    sr.Close();
                }
            }

            DialogResult ret = wListBoxDialog.ShowDlg(ref lst, title, access);

            if (access != wControlAccess.ReadOnly)
            {
                using (StreamWriter sw = new StreamWriter(txtFileName))
                {
                    foreach (string s in lst)
                    {
                        sw.WriteLine(s);
                    }
                    sw.Close();
                }
            }

            return ret;
        }
        /// <summary>
        /// List is a reference type, so the Clear and Add calls made through the ref overload still
        /// change the caller's list even without ref.
        /// </summary>
        public static DialogResult ShowDlg(List<string> stringList, string title, wControlAccess access)
        {
            return wListBoxDialog.ShowDlg(ref stringList, title, access);
        }
        public static DialogResult ShowDlg(ref List<string> stringList, string title, wControlAccess access)
        {
            int selIndex = 0;
            return ShowDlg(ref stringList, title, access, ref selIndex, false);
        }
        /// <summary>
        /// On OK, selectedIndex receives the final selection and, unless access is ReadOnly,
        /// stringList is replaced with the item texts. Any other result sets selectedIndex to -1
        /// and leaves the list untouched.
        /// </summary>
        public static DialogResult ShowDlg(ref List<string> stringList, string title, wControlAccess access, ref int selectedIndex, bool autoSelectedItemActivate)
        {
            using (wListBoxDialog frm = new wListBoxDialog())
            {
                // Access is set before the items are added, which also puts MainCtrl into
                // read-only mode for ReadOnly access.
                frm.Access = access;
                frm.Text = title;
                frm.MainCtrl.AddRange(stringList);
                frm.MainCtrl.SelectedIndex = selectedIndex;
                frm.AutoSelectedItemActivate = autoSelectedItemActivate;
                DialogResult ret = frm.ShowDialog();

                if (ret == DialogResult.OK)
                {
                    selectedIndex = frm.MainCtrl.SelectedIndex;
                    
                    if (access != wControlAccess.ReadOnly)
                    {
                        stringList.Clear();
                        for (int i = 0; i < frm.MainCtrl.Count; i++)
                        {
                            stringList.Add(frm.MainCtrl[i].Text);
                        }
                    }
                }
                else
                {
                    selectedIndex = -1;
                }

                return ret;
            }
        }
       
        /// <summary>
        /// Default OK means that, in read-only mode, activating an item closes the dialog as if
        /// Done was chosen; None turns this off.
        /// </summary>
        private DialogResult itemActivateResult = DialogResult.OK;


        public wListBoxDialog()
        {
            InitializeComponent();
            // The container is created after InitializeComponent; Dispose releases it.
            components = new System.ComponentModel.Container();

            MenuEx.SetActive(!wControls.ClassicMenu);

            // These handlers are attached here rather than in InitializeComponent; EditItem drives
            // the close-on-activate behaviour.
            MainCtrl.EditItem += new System.EventHandler(this.elbMainEditItem);
            miMenu.Popup += new System.EventHandler(this.miMenuPopup);

            MainCtrl.Focus();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // With AutoSelectedItemActivate, the editor opens on the preselected line as soon as
            // the form loads, through the same path as the Edit menu item.
            if (AutoSelectedItemActivate)
            {
                miEdit_Click(this, new EventArgs());
            }
        }

        private void miMenuPopup(object sender, EventArgs e)
        {
            // For ReadOnly access the popup leaves the states set by Access, so everything stays
            // disabled. Otherwise Edit needs a selection, and Remove needs both a selection and
            // FullControl.
            if (this.access != wControlAccess.ReadOnly)
            {
                miEdit.Enabled = (MainCtrl.SelectedIndex != -1);
                miRemove.Enabled = miEdit.Enabled && (this.access == wControlAccess.FullControl);
            }

        }

        private void elbMainEditItem(object sender, EventArgs e)
        {
            // Only in read-only mode: setting DialogResult closes the modal dialog with
            // ItemActivateResult.
            if (MainCtrl.ReadOnly && (ItemActivateResult != DialogResult.None))
            {
                this.DialogResult = ItemActivateResult;
            }
        }

        /// <summary>
        /// Освободить все используемые ресурсы.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Only the container is released here; the menu and list control are handled by the
            // base form.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.MainMenu = new System.Windows.Forms.MainMenu();
            this.miDone = new System.Windows.Forms.MenuItem();
            this.miMenu = new System.Windows.Forms.MenuItem();
            this.miNew = new System.Windows.Forms.MenuItem();
            this.miEdit = new System.Windows.Forms.MenuItem();
            this.miRemove = new System.Windows.Forms.MenuItem();
            this.miCancel = new System.Windows.Forms.MenuItem();
            this.MainCtrl = new solneVo.Controls.wListBoxEdit();
            this.MenuEx = new solneVo.Controls.wMenu();
            this.SuspendLayout();
            // 
            // MainMenu
            // 
            this.MainMenu.MenuItems.Add(this.miDone);
            this.MainMenu.MenuItems.Add(this.miMenu);
            // 
            // miDone
            // 
            this.miDone.Text = "Done";
            this.miDone.Click += new System.EventHandler(this.miDone_Click);
            // 
            // miMenu
            // 
            this.miMenu.MenuItems.Add(this.miNew);
            this.miMenu.MenuItems.Add(this.miEdit);
            this.miMenu.MenuItems.Add(this.miRemove);
            this.miMenu.MenuItems.Add(this.miCancel);
            this.miMenu.Text = "Menu";
            // 
            // miNew
            // 
            this.miNew.Text = "New";
            this.miNew.Click += new System.EventHandler(this.miNew_Click);
            // 
            // miEdit
            // 
            this.miEdit.Text = "Edit";
            this.miEdit.Click += new System.EventHandler(this.miEdit_Click);
            // 
            // miRemove
            // 
            this.miRemove.Text = "Remove";
            this.miRemove.Click += new System.EventHandler(this.miRemove_Click);
            // 
            // miCancel
            // 
            this.miCancel.Text = "Cancel";
            this.miCancel.Click += new System.EventHandler(this.miCancel_Click);
            // 
            // MainCtrl
            // 
            this.MainCtrl.BackgroundImageColor = System.Drawing.Color.Transparent;
            this.MainCtrl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.MainCtrl.DrawLine = false;
            this.MainCtrl.Location = new System.Drawing.Point(0, 0);
            this.MainCtrl.Name = "elbMain";
            this.MainCtrl.Parent = this;
            this.MainCtrl.ReadOnly = false;
            this.MainCtrl.RoundScrool = true;
            this.MainCtrl.SelectedIndex = -1;
            this.MainCtrl.Size = new System.Drawing.Size(176, 180);
            this.MainCtrl.TabIndex = 0;
            // 
            // MenuEx
            // 
            this.MenuEx.Parent = this;
            this.MenuEx.Visible = true;
            // 
            // wListBoxDialog
            // 
            this.ClientSize = new System.Drawing.Size(176, 180);
            this.Controls.Add(this.MainCtrl);
            this.Menu = this.MainMenu;

            this.Name = "wListBoxDialog";
            this.ResumeLayout(false);

        }

        public wControlAccess Access
        {
            get { return access; }
            set
            {
                // ReadOnly disables New, Edit and Remove; Change enables only Edit; FullControl
                // enables all three. The list becomes read-only only for ReadOnly.
                this.access = value;
                this.miNew.Enabled = (this.access == wControlAccess.FullControl);
                this.miRemove.Enabled = (this.access == wControlAccess.FullControl);
                this.miEdit.Enabled = ((this.access == wControlAccess.Change) || (this.access == wControlAccess.FullControl));
                MainCtrl.ReadOnly = (this.access == wControlAccess.ReadOnly);
            }
        }

        public bool AutoSelectedItemActivate
        {
            get { return this.autoSelectedItemActivate; }
            set { this.autoSelectedItemActivate = value; }
        }

        public DialogResult ItemActivateResult
        {
            get { return this.itemActivateResult; }
            set { this.itemActivateResult = value; }
        }
        

        private void miDone_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.OK;
        }

        private void miCancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// Appends an empty item, selects it as the last index and opens it for editing at once.
        /// </summary>
        protected virtual void miNew_Click(object sender, EventArgs e)
        {
            MainCtrl.Focus();

            MainCtrl.Add(new ListBoxItem(""));
            MainCtrl.SelectedIndex = MainCtrl.Count - 1;
            MainCtrl.EditLine(MainCtrl.SelectedIndex);
        }

        protected virtual void miEdit_Click(object sender, EventArgs e)
        {
            // With no selection this does nothing, so AutoSelectedItemActivate with index -1 opens
            // no editor.
            if (MainCtrl.SelectedIndex != -1)
            {
                MainCtrl.Focus();
                MainCtrl.EditLine(MainCtrl.SelectedIndex);
            }
        }

        /// <summary>
        /// The selection moves to the item now at the removed index, or to the new last item. With
        /// three items, removing index 1 or 2 leaves index 1 selected, and removing index 0 leaves
        /// index 0. An emptied list keeps whatever selection RemoveAt left.
        /// </summary>
        protected virtual void miRemove_Click(object sender, EventArgs e)
        {
            MainCtrl.Focus();
            int pIndex = MainCtrl.SelectedIndex;
            MainCtrl.RemoveAt(pIndex);
            if (MainCtrl.Count > 0)
            {
                MainCtrl.SelectedIndex = (pIndex < MainCtrl.Count - 1 ? pIndex : MainCtrl.Count - 1);
            }
        }
    }
}
