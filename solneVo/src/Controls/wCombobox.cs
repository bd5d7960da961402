/*
 * A selection control over a list of objects that shows the text of the selected item. The
 * selection is the integer selIndex, with -1 meaning none. Each change through SelectedIndex
 * copies the item text into base.Text, and that copy lets the selection be found again by text
 * after the list is replaced. The arrow keys, Next/Prev, Select and Text all go through that
 * setter, so they raise SelectedIndexChanged. Picking an item opens the list dialog, whose edited
 * list may replace Items unless Access is ReadOnly.
 */
using System;
using System.Collections.Generic;
using solneVo.Controls;
using System.Windows.Forms;
using System.ComponentModel;
using solneVo.Dialogs;
using System.Runtime.CompilerServices;

namespace solneVo.Controls
{
    [DesignTimeVisible(true)]
	public class wComboBox : wRLControl
	{
        /// <summary>
        /// Passed to the list dialog. Any value but ReadOnly lets the dialog's edited strings
        /// replace Items.
        /// </summary>
        private wControlAccess access;
        private EventHandlerSelectedIndexChanged selectedIndexChangedHandler;
        private List<object> itemList;
        private bool loop;
        /// <summary>
        /// Clear, Lines and OnItemSelect assign this directly, so those paths neither raise
        /// SelectedIndexChanged nor update base.Text.
        /// </summary>
        protected int selIndex = -1;

		public wComboBox()
		{
			InitializeComponent();
		}

        private void InitializeComponent()
        {
            Items = new List<object>(0);
            LeftKey += new EventHandler(ComboBoxLeftKey);
            RightKey += new EventHandler(ComboBoxRightKey);
            ItemSelect += new EventHandler(OnItemSelect);
            Loop = true;
        }

        // Events
        protected override void OnItemSelect(object sender, EventArgs e)
        {
            // Starts at the position of the current Text. Because the loop does not stop at a
            // match, duplicate texts yield the last one.
            int index = -1;
            List<string> items = new List<string>();
            for (int i = 0; i < Items.Count; i++)
            {
                string itemText = Items[i].ToString();
                if (itemText == Text)
                {
                    index = i;
                }
                items.Add(itemText);
            }
            // The texts and the index go in by ref and are read back after the dialog closes. Only
            // an OK result uses them.
            DialogResult dr = wListBoxDialog.ShowDlg(ref items, "", this.access, ref index, this.TapHolded);
            if (dr == DialogResult.OK)
            {
                // Fill items
                if (this.access != wControlAccess.ReadOnly)
                {
                    // Items are rebuilt from the dialog's strings, so any non-string items become
                    // their text.
                    Items.Clear();
                    for (int i = 0; i < items.Count; i++)
                    {
                        Items.Add(items[i]);
                    }
                }
                // Select
                if (index != -1)
                {
                    // Select searches by text again, so with duplicate texts the first equal item
                    // becomes selected, which may differ from index.
                    Select(Items[index].ToString());
                }
                else
                {
                    // Nothing picked: the selection follows its item in the list as edited, and
                    // ends if the item was removed.
                    selIndex = IndexOf(base.Text);
                }
                this.Focus();
            }
        }

        protected virtual void OnSelectedIndexChanged(object sender, EventArgsSelectedIndexChanged e)
		{
            if (selectedIndexChangedHandler != null)
            {
                selectedIndexChangedHandler(sender, e);
            }
		}

		/// <summary>
		/// The right key wraps from the last item to the first whatever Loop says. With no
		/// selection (-1) it moves to item 0.
		/// </summary>
		private void ComboBoxRightKey(object sender, EventArgs e)
		{
			if(Items.Count > 0)
			{
                if (selIndex + 1 >= Items.Count)
				{
					SelectedIndex = 0;
				}
				else
				{
					SelectedIndex+=1;
				}
			}
		}

		/// <summary>
		/// The left key wraps from the first item to the last, ignoring Loop. With no selection it
		/// also goes to the last item, since -2 &lt; 0.
		/// </summary>
		private void ComboBoxLeftKey(object sender, EventArgs e)
		{
			if(Items.Count > 0)
			{
                if (selIndex - 1 < 0)
				{
					SelectedIndex = Items.Count -1;
				}
				else
				{
					SelectedIndex-=1;
				}
			}
		}

		#region Properties

		public wControlAccess Access
		{
			get
			{
				return access;
			}
			set
			{
				access = value;
			}
		}

        public int SelectedIndex
        {
            get
            {
                return selIndex;
            }
            set
            {
                // Ignores the current index, empty lists and out-of-range values, so -1 can never
                // be set here. Clear resets it, as does a replaced list that lacks the item. The
                // event therefore fires only on a real change, and it carries the old index.
                if(selIndex != value && Items != null && Items.Count > 0 && value < Items.Count && value > -1)
                {
                    int oldIndex = selIndex;
                    selIndex = value;
                    // Keeping base.Text equal to the item text lets IndexOf(base.Text) find the
                    // item again after the list is rebuilt.
                    base.Text = Items[selIndex].ToString();
                    Refresh();
                    // The old index is -1 on the first selection after creation or Clear.
                    OnSelectedIndexChanged(this, new EventArgsSelectedIndexChanged(oldIndex));
                }
            }
        }

        public List<object> Items
        {
            get
            {
                return itemList;
            }
            private set
            {
                itemList = value;
            }
        }

        /// <summary>
        /// Appends without touching the selection or raising the event.
        /// </summary>
        public void AddStringItems(List<string> items)
        {
            foreach (string item in items)
            {
                Items.Add(item);
            }
        }

        /// <summary>
        /// After this, Text falls back to base.Text, which still holds the last item text. No event
        /// is raised.
        /// </summary>
        public void Clear()
        {
            Items.Clear();
            selIndex = -1;
        }

		public bool Loop
		{
			get
			{
				return loop;
			}
			set
			{
				loop = value;
			}
		}

        /// <summary>
        /// Exact, case-sensitive match on ToString. Returns the first hit, or -1.
        /// </summary>
        public int IndexOf(string itemText)
        {
            for (int i = 0; i < Items.Count; i++)
            {
                if (Items[i].ToString() == itemText)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// An unknown name selects the first item when the list is not empty. For example, items
        /// a,b with "x" selects a. With an empty list nothing changes.
        /// </summary>
        public void Select(string itemName)
        {
            int index = IndexOf(itemName);
            if (index != -1)
            {
                // Set before SelectedIndex so base.Text holds the name even when that index is
                // already selected and the setter does nothing.
                base.Text = itemName;
            }
            else
            {
                if(Items.Count > 0)
                    index = 0;
            }
            SelectedIndex = index;
        }

        public event EventHandlerSelectedIndexChanged SelectedIndexChanged
        {
            // Synchronized makes add and remove lock on the control instance, so concurrent
            // subscriptions cannot overwrite each other's combined delegate.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                selectedIndexChangedHandler = (EventHandlerSelectedIndexChanged)Delegate.Combine(selectedIndexChangedHandler, value);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                selectedIndexChangedHandler = (EventHandlerSelectedIndexChanged)Delegate.Remove(selectedIndexChangedHandler, value);
            }
        }

		public override string Text
		{
			get
			{
				if(Items.Count > 0 && selIndex > -1)
                    return Items[selIndex].ToString();
                return base.Text; 
			}
			set
			{
				// Goes through Select, so text that is not in the list selects item 0.
				Select(value);
			}
		}

        public string Lines
        {
            get
            {
                string lines = "";
                // Each item is cast to string. For example, items a, b, c give "a,b,c".
                foreach (string s in Items)
                {
                    lines += s + ",";
                }
                if (lines != "" && lines.Substring(lines.Length - 1, 1) == ",")
                {
                    lines = lines.Substring(0, lines.Length - 1);
                }
                return lines;
            }
            set
            {
                // A value with no comma, including an empty one, leaves Items untouched. Otherwise
                // the items are replaced and then sorted, and the selection follows its item, or
                // ends when the new list lacks it.
                if (value.IndexOf(",") != -1)
                {
                    string[] lines = value.Split(',');
                    Items.Clear();
                    for (int i = 0; i < lines.Length; i++)
                    {
                        Items.Add(lines[i]);
                    }
                    Items.Sort();
                    selIndex = IndexOf(base.Text);
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Unlike the arrow keys, Next and Prev honour Loop: at the end of the list with Loop
        /// false, the selection stays where it is.
        /// </summary>
        public void Next()
        {
            if (SelectedIndex < Items.Count - 1)
            {
                SelectedIndex += 1;
            }
            else
            {
                if (Loop)
                {
                    SelectedIndex = 0;
                }
            }
        }

        public void Prev()
        {
            if (SelectedIndex > 0)
            {
                SelectedIndex -= 1;
            }
            else
            {
                if (Loop)
                {
                    // With no selection, a looping Prev also lands on the last item.
                    SelectedIndex = Items.Count - 1;
                }
            }
        }
        #endregion
    }
}
