/*
 * Soft-key menu for a form. wMenu swaps the form's menu for one or two soft keys that mirror the
 * first two top-level items of the saved menu, and wPopupMenu draws their submenus as numbered
 * panels over the form. A soft-key press raises the item's Popup and Click, then opens a top-level
 * wPopupMenu if the item has subitems. Choosing a row with subitems opens a child panel linked
 * through parentMenu/childMenu, while choosing a leaf hides the chain before raising its Click.
 * wMenu owns the screen snapshot that every panel alpha-blends and disposes it when the top panel
 * is hidden; focus changes drive most closing, since a panel that regains focus disposes its
 * children and losing focus to the form hides them all.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using solneVo;
using solneVo.Drawing;
using ColorTranslator = solneVo.Drawing.ColorTranslator;

namespace solneVo.Controls
{
    [DesignTimeVisible(true)]
    public class wMenu : wComponent
    {
        /// <summary>
        /// The form's own menu, saved by SetActive(true) and restored on deactivation; mnMain reads
        /// it, so it is null until the first activation and the soft keys show empty text until
        /// then.
        /// </summary>
        private MainMenu mainMenu;
        /// <summary>
        /// Replacement menu holding only the soft keys miLeft and miRight.
        /// </summary>
        private MainMenu ctMenu;
        private MenuItem miLeft;

        private MenuItem miRight;
        /// <summary>
        /// The open top-level popup, or null; at most one is open at a time.
        /// </summary>
        private wPopupMenu topMenu = null;
        private bool active = false;
        /// <summary>
        /// Set while HideTopMenu is hiding topMenu, so a nested HideTopMenu raised during that hide
        /// does not hide it again.
        /// </summary>
        private bool topMenuDisposing = false;

        public wMenu()
        {
            //
            // Required for Windows.Forms Class Composition Designer support
            //
            InitializeComponent();
        }
        ~wMenu()
        {
            this.Dispose(false);
        }
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
        
        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.ctMenu = new MainMenu();

            this.miRight = new System.Windows.Forms.MenuItem();
            miRight.Click += new EventHandler(this.miRight_Click);
            RefreshRight();

            this.miLeft = new System.Windows.Forms.MenuItem();
            miLeft.Click += new EventHandler(this.miLeft_Click);
            RefreshLeft();
        }
        #endregion

        #region Events

        /// <summary>
        /// Order matters: the key text is refreshed, the mirrored item's Popup and Click run, and
        /// only then is its submenu shown, so handlers can change the subitems first.
        /// </summary>
        private void miLeft_Click(object sender, EventArgs e)
        {
            if (mnMain != null && mnMain.MenuItems != null && mnMain.MenuItems[0] != null)
            {
                RefreshLeft();
                InvokeMenuPopup(mnMain.MenuItems[0]);
                wMenu.InvokeMenuClick((Control)Parent, mnMain.MenuItems[0]);
                ShowMenu(mnMain.MenuItems[0]);
            }
        }
        /// <summary>
        /// Same sequence as miLeft_Click, for the second top-level item.
        /// </summary>
        private void miRight_Click(object sender, EventArgs e)
        {
            if (mnMain != null && mnMain.MenuItems != null && mnMain.MenuItems[1] != null)
            {
                RefreshRight();
                InvokeMenuPopup(mnMain.MenuItems[1]);
                wMenu.InvokeMenuClick((Control)Parent, mnMain.MenuItems[1]);
                ShowMenu(mnMain.MenuItems[1]);
            }
        }
        #endregion

        private Bitmap alphaBitmap;
        public Bitmap AlphaBitmap
        {
            get { return alphaBitmap; }
            protected set { alphaBitmap = value; }
        }

        /// <summary>
        /// Blend value a popup's fade ends at; AlphaBack (200) is where the fade starts.
        /// </summary>
        private byte alphaFront = 20;
        public byte AlphaFront
        {
            get { return alphaFront; }
        }

        private byte alphaBack = 200;
        public byte AlphaBack
        {
            get { return alphaBack; }
        }

        #region Visible
        private bool visible = true;
        private void ParentInvalidate()
        {
            if (this.Parent != null)
            {
                this.Parent.Invalidate();
            }
        }

        /// <summary>
        /// Only setting true repaints the parent; setting false invalidates nothing.
        /// </summary>
        public bool Visible
        {
            get { return visible; }
            set 
            { 
                visible = value;
                if (visible)
                {
                    this.ParentInvalidate();
                }
            }
        }
        #endregion

        #region Active

        public bool Active
        {
            get { return this.active; }
        }
        /// <summary>
        /// Activates or deactivates according to the global wControls.ClassicMenu setting.
        /// </summary>
        public void SetActive()
        {
            this.SetActive(wControls.ClassicMenu);
        }
        /// <summary>
        /// Acts only when the value changes, and needs Parent to be a Form whose Menu already
        /// exists, since its item count is read. Activation saves that menu and installs ctMenu
        /// with one soft key when the menu has exactly one top-level item, otherwise two.
        /// Deactivation puts the saved menu back, and with no Parent only the flag changes.
        /// </summary>
        public void SetActive(bool value)
        {
            try
            {
                if (this.active != value)
                {
                    this.active = value;
                    if (this.Parent != null)
                    {
                        Form frmBase = (Form)Parent;
                        if (this.active)
                        {
                            mainMenu = frmBase.Menu;
                            ctMenu.MenuItems.Clear();
                            if (this.mnMain.MenuItems.Count == 1)
                            {
                                ctMenu.MenuItems.Add(miLeft);
                                RefreshLeft();
                            } 
                            else
                            {
                                ctMenu.MenuItems.Add(miLeft);
                                ctMenu.MenuItems.Add(miRight);
                                RefreshLeft();
                                RefreshRight();
                            }
                            
                            frmBase.Menu = ctMenu;
                        }
                        else
                        {
                            frmBase.Menu = mainMenu;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Opens a popup only when the item has subitems; for an item without them the caller has
        /// already raised Click. Errors are swallowed.
        /// </summary>
        private void ShowMenu(MenuItem menuItems)
        {
            try
            {
                #region Droid
                // Auto-scroll stays off while a popup is open and is turned back on in
                // HideTopMenu. An item without subitems opens no popup and leaves it on.
                if (menuItems.MenuItems.Count > 0) this.Parent.AutoScroll = false;
                #endregion
                if (this.topMenu == null && menuItems.MenuItems.Count > 0)
                {
                    // One snapshot serves every panel of this menu. The form is focused and
                    // pending messages are processed so it has repainted before the screen is
                    // captured.
                    if (alphaBitmap == null)
                    {
                        // Take snapshot only at first submenu
                        this.Parent.Focus();
                        Application.DoEvents();
                        alphaBitmap = solneVo.Drawing.GDI.SnapshotFull();
                    }
                    // A null parent popup makes this the top-level panel, centred on the form.
                    this.topMenu = new wPopupMenu(null, this.Parent, this);
                    this.topMenu.ShowMenu(menuItems);
                }
                else if (menuItems.MenuItems.Count > 0)
                {
                    // With a popup already open, focusing the form takes focus from the active
                    // panel, whose OnLostFocus then decides whether to hide the chain.
                    this.Parent.Focus();
                } 
            }
            catch 
            {
            }
        }
        /// <summary>
        /// Disposes the snapshot so the next ShowMenu captures a fresh one, hides the whole popup
        /// chain and turns auto-scroll back on; Parent must not be null.
        /// </summary>
        public void HideTopMenu()
        {
            if (alphaBitmap != null)
            {
                alphaBitmap.Dispose();
                alphaBitmap = null;
            }
    
            if (this.topMenu != null && !topMenuDisposing)
            {
                // Hiding disposes panels and moves focus, and a panel's OnLostFocus can call back
                // here before topMenu is cleared; the flag stops that nested call.
                topMenuDisposing = true;
                this.topMenu.HideMenu();
                this.topMenu = null;
                topMenuDisposing = false;
            }
            #region Droid
            this.Parent.AutoScroll = true;
            #endregion
        }

        public void Deactivate()
        {
            this.HideTopMenu();
        }

        /// <summary>
        /// Raises the item's Click handlers; nothing runs when no handler is attached.
        /// </summary>
        public static void InvokeMenuClick(Control parent, MenuItem menu)
        {
            menu.PerformClick();
        }
        /// <summary>
        /// OnPopup is protected on MenuItem, so reflection calls it to raise the item's Popup
        /// event, the event raised before an item's subitems are shown.
        /// </summary>
        internal static void InvokeMenuPopup(MenuItem menu)
        {
            typeof(MenuItem).GetMethod("OnPopup", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(menu, new object[] { EventArgs.Empty });
        }

        private MainMenu mnMain
        {
            get { return mainMenu; }
        }
        /// <summary>
        /// Copies the text and enabled state of the saved menu's second item. With no saved menu
        /// the text is cleared; with fewer than two items the index throws and the catch leaves the
        /// key unchanged.
        /// </summary>
        public void RefreshRight()
        {
            try
            {
                if (this.mnMain == null)
                {
                    this.miRight.Text = "";
                }
                else
                {
                    this.miRight.Text = this.mnMain.MenuItems[1].Text;
                    this.miRight.Enabled = this.mnMain.MenuItems[1].Enabled;
                }
            }
            catch 
            { }
        }
        /// <summary>
        /// Same as RefreshRight, for the first item.
        /// </summary>
        public void RefreshLeft()
        {
            try
            {
                if (this.mnMain == null )
                {
                    this.miLeft.Text = "";
                }
                else
                {
                    this.miLeft.Text = this.mnMain.MenuItems[0].Text;
                    this.miLeft.Enabled = this.mnMain.MenuItems[0].Enabled;
                }
            }
            catch
            { }
        }
        #endregion
    }

    #region wPopupMenu
    /// <summary>
    /// A numbered menu panel drawn over the form. CreateMenuFace lays out the rows and caches them
    /// in bmpFace, and each paint draws that cache, the highlighted row and an alpha blend of the
    /// form snapshot. Submenus add a final "&lt;&lt;&lt;" row that goes back.
    /// </summary>
    public class wPopupMenu : wControl
    {
        /// <summary>
        /// How far a child panel overlaps its parent horizontally, and the margin GetMenuPos keeps
        /// from the form edges.
        /// </summary>
        private const int cDifMenuW = 10;
        private const int cDifMenuH = 0;

        /// <summary>
        /// Snapshot shared from ownerMenu; this panel reads it, but wMenu disposes it.
        /// </summary>
        private Bitmap AlphaBitmap;
        private byte Alpha;
        private wMenu ownerMenu;
        /// <summary>
        /// The submenu panel opened from this one, or null.
        /// </summary>
        private wPopupMenu childMenu;
        /// <summary>
        /// The panel this one was opened from; null for the top level.
        /// </summary>
        private wPopupMenu parentMenu;
        /// <summary>
        /// Cached panel image with every row unhighlighted, built by CreateMenuFace.
        /// </summary>
        private Bitmap bmpFace;
        private int itemHeight;

        private Font miFont = new Font(FontFamily.GenericSansSerif, 9.0f, FontStyle.Regular);
        private SolidBrush miBrush = new SolidBrush(Color.Black);
        private Pen miPen = new Pen(Color.White);

        private MenuItem popupMenu;
        /// <summary>
        /// Maps each MenuItem under the shown item, at every depth, to its parent item; filled by
        /// CreateHTofMenu.
        /// </summary>
        private Hashtable menuItems = new Hashtable();
        /// <summary>
        /// Inner padding in pixels around the rows.
        /// </summary>
        private int osx = 2;
        private int osy = 2;
        /// <summary>
        /// Cleared by each Up/Down move and set again only when a redraw runs, so held arrow keys
        /// cannot move the highlight faster than it is drawn.
        /// </summary>
        private bool canMove = true;
        /// <summary>
        /// -1 until CreateMenuFace sets it to 0.
        /// </summary>
        private int selectedItemIndex = -1;

        public wPopupMenu(wPopupMenu pMenu, IwControl owner, wMenu oMenu)
        {
            // Child panels take the parent's name plus "+", so nesting depth shows in the name:
            // plm, plm+, plm++.
            this.Name = pMenu == null ? "plm" : pMenu.Name + "+";
            this.Parent = owner;
            ownerMenu = oMenu;
            parentMenu = pMenu;
            InitializeComponent();
        }

        ~wPopupMenu()
        {
            Dispose(false);
        }

        /// <summary>
        /// Panels start hidden and at the AlphaBack blend; ShowMenu shows them, and the focus it
        /// gives starts the fade.
        /// </summary>
        private void InitializeComponent()
        {            
            SuspendLayout();

            this.Visible = false;
            this.AlphaBitmap = ownerMenu.AlphaBitmap;
            this.Border.Edge = true;
            this.SetAlpha();
            this.Font = new Font(this.Parent.Font.Name, this.Parent.Font.Size, FontStyle.Bold);

            ResumeLayout();
        }
        /// <summary>
        /// Releases the cached face and the drawing objects; the snapshot is left to wMenu.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (this.bmpFace != null)
            {
                this.bmpFace.Dispose();
                this.bmpFace = null;
            }
            if (miFont != null)
            {
                miFont.Dispose();
                miFont = null;
            }
            if (miBrush != null)
            {
                miBrush.Dispose();
                miBrush = null;
            }
            if (miPen != null)
            {
                miPen.Dispose();
                miPen = null;
            }
            GC.SuppressFinalize(this);
        }

        #region Animation

        /// <summary>
        /// Number of fade steps; 0 makes SetAlpha jump straight to AlphaFront.
        /// </summary>
        private int thStepCnt = 6;
        private int thStep;
        private void SetAlpha()
        {
            if (thStepCnt == 0)
            {
                this.Alpha = this.ownerMenu.AlphaFront;
                this.Invalidate();
                return;
            }
            // With AlphaBack 200, AlphaFront 20 and 6 steps, thStep = -180 / 6 = -30, so Alpha
            // goes 200, 170, ... down to 20.
            thStep = -(this.ownerMenu.AlphaBack - this.ownerMenu.AlphaFront) / thStepCnt;
            this.Alpha = this.ownerMenu.AlphaBack;
        }
        /// <summary>
        /// Paints the cached face with the selected row, then the face style, then the selected row
        /// again on top when focused, and finally the snapshot blend.
        /// </summary>
        protected override void DrawBackFace(Graphics g)
        {
            RedrawFace(g, selectedItemIndex);
            if (this.FaceStyleInterface != null)
            {
                FaceStyleInterface.DrawFace(g, this);
            }
            if (this.Focused)
            {
                DrawItem(g, selectedItemIndex, selectedItemIndex);
            }
            DrawAlphaBlend(g);
        }
        #endregion

        #region Events
        
        /// <summary>
        /// Digits and letters pick rows by the labels DrawItem prints, and Escape or Backspace
        /// closes every panel. An index past the last item hits no MenuItem, so ItemSelected treats
        /// it like the "&lt;&lt;&lt;" row; errors are swallowed.
        /// </summary>
        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            try
            {
                if (e.KeyChar >= '0' && e.KeyChar <= '9')
                {
                    // '1' to '9' pick rows 0 to 8. '0' gives -1, which becomes the row labelled 0:
                    // the last item, or a submenu's "<<<" row.
                    int idx = e.KeyChar - '1';
                    if (idx == -1)
                    {
                        idx = this.LastItemIndex;
                    }
                    // The char is passed on as a key code: '1' is 49, which is Keys.D1, so
                    // IsNumericKey accepts it.
                    ItemSelected(idx, (Keys)e.KeyChar);
                    e.Handled = true;
                }
                else if (e.KeyChar >= '`' && e.KeyChar <= 'i')
                {
                    // 'a' to 'i' pick rows 0 to 8. '`' gives -1 and maps to the row labelled 0, as
                    // '0' does.
                    int idx = e.KeyChar - 'a';
                    if (idx == -1)
                    {
                        idx = this.LastItemIndex;
                    }
                    // 'a' to 'i' are 97 to 105, the codes of Keys.NumPad1 to NumPad9, and '`' is
                    // NumPad0, so these also count as numeric keys.
                    ItemSelected(idx, (Keys)e.KeyChar);
                    e.Handled = true;
                }
                else if (e.KeyChar == (char)Keys.Escape || e.KeyChar == (char)Keys.Back)
                {
                    e.Handled = true;
                    ownerMenu.HideTopMenu();
                }
                else
                {
                    base.OnKeyPress(e);
                }
            }
            catch
            {}
        }

        /// <summary>
        /// Up/Down move the highlight through SelectedItemIndex, which wraps at both ends; while
        /// canMove is false the key goes to the base instead.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if ((e.KeyCode == Keys.Up || e.KeyCode == Keys.Down) && canMove)
            {
                if (popupMenu == null || popupMenu.MenuItems == null)
                {
                    return;
                }
                this.canMove = false;
                if (e.KeyCode == Keys.Up)
                {
                    SelectedItemIndex--;
                }
                if (e.KeyCode == Keys.Down)
                {
                    SelectedItemIndex++;
                }
            }
            else
            {
                base.OnKeyDown(e);
            }
        }

        /// <summary>
        /// Return and Right open or choose the highlighted row, and Left goes back; ItemSelected
        /// tells them apart by KeyCode.
        /// </summary>
        protected override void OnKeyUp(KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return || e.KeyCode == Keys.Right)
            {
                this.ItemSelected(this.selectedItemIndex, e.KeyCode);
            }
            if (e.KeyCode == Keys.Left)
            {
                this.ItemSelected(this.selectedItemIndex, e.KeyCode);
            }
            base.OnKeyUp(e);
        }
        /// <summary>
        /// A tap chooses the row under it when no submenu is open. With a child open it only moves
        /// the highlight and refocuses this panel, and OnGotFocus then closes the child.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            int idx = GetItemAtPos(e.Y);
            if (this.childMenu == null)
            {
                Keys lastKey = this.childMenu == null ? Keys.Return : Keys.Left;
                this.ItemSelected(idx, lastKey);
            }
            else
            {
                this.SelectedItemIndex = idx;
                this.Refresh();
                this.Focus();
            }
        }

        /// <summary>
        /// Regaining focus is how a panel closes its submenus: the whole child chain is disposed,
        /// then the fade restarts.
        /// </summary>
        protected override void OnGotFocus(EventArgs e)
        {
            ChildDispose(childMenu);
            childMenu = null;
            StartAnimation();
            base.OnGotFocus(e);
        }
        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);
            // The chain is hidden when a lone top-level panel loses focus or when the form has
            // focus; otherwise, if a child panel took focus, this panel just returns to the
            // AlphaBack blend.
            if ((parentMenu == null && childMenu == null) || this.Parent.Focused)
            {
                ownerMenu.HideTopMenu();
            }
            else
            {
                if (childMenu != null)
                {
                    Alpha = ownerMenu.AlphaBack;
                }
            }
        }
        #endregion

        #region building
        /// <summary>
        /// Create hash table for one level submenu
        /// </summary>
        /// <param name="pmi"></param>
        private void CreateHTofMenu(MenuItem pmi)
        {
            // Recurses into every item with subitems; an item already in the table keeps its first
            // parent.
            foreach (MenuItem mi in pmi.MenuItems)
            {
                if (!menuItems.ContainsKey(mi) && pmi != null)
                {
                    menuItems.Add(mi, pmi);
                }
                if (mi.MenuItems.Count > 0)
                {
                    CreateHTofMenu(mi);
                }
            }
        }

        /// <summary>
        /// Sizes and places the panel, then draws the unhighlighted rows into bmpFace. Row height
        /// is 90% of the form height divided by the row count, but 1.2 times GDI.ItemHeight is used
        /// when GDI.ItemHeight is below that. A form 320 high with 4 rows gives 288 / 4 = 72; with
        /// GDI.ItemHeight 40 this becomes 48, and the panel is 2 * 2 + 48 * 4 = 196 high.
        /// </summary>
        private void CreateMenuFace()
        {
            if (this.popupMenu == null)
                return;
            // Submenus get one extra row for "<<<".
            int iCount = parentMenu == null ? popupMenu.MenuItems.Count : popupMenu.MenuItems.Count + 1;
            this.itemHeight = Convert.ToInt32((Parent.Height - 0.1 * Parent.Height) / iCount);
            if (GDI.ItemHeight < itemHeight)
                this.itemHeight = Convert.ToInt32(GDI.ItemHeight * 1.2);

            this.Height = (2 * osy + itemHeight * iCount);
            // Width is the widest item text plus the padding and GDI.GetDpiX(60).
            this.Width = (2 * osx + GetMaxWidth(popupMenu) + GDI.GetDpiX(60));

            if (parentMenu == null)
            {
                // Top-Level menu
                this.Top = (Parent.Height - this.Height) / 2;
                this.Left = (Parent.Width - this.Width) / 2;
            }
            else
            {
                // A child panel starts level with its parent's highlighted row and overlaps the
                // parent's right edge by cDifMenuW; GetMenuPos then pulls it back inside the form.
                this.Top = parentMenu.Top + parentMenu.SelectedItemIndex * parentMenu.itemHeight;
                this.Top = this.GetMenuPos(this.Top, this.Height, parentMenu.Top, parentMenu.Height,
                    Parent.Height, 0);

                this.Left = parentMenu.Left + parentMenu.Width - cDifMenuW;
                this.Left = this.GetMenuPos(this.Left, this.Width, parentMenu.Left, parentMenu.Width,
                    Parent.Width, cDifMenuW);
            }

            // bmpFace is sized to the base buffer image, not to Width and Height.
            bmpFace = new Bitmap(this.BufferImage.Width, this.BufferImage.Height);
            using (Graphics gr = Graphics.FromImage(this.bmpFace))
            {
                miBrush.Color = ColorTranslator.MenuColor;
                //drawing rect
                gr.FillRectangle(miBrush, 0, 0, this.Width, this.Height);
                miPen.Color = this.ForeColor; 
                gr.DrawRectangle(miPen, 0, 0, this.Width - 1, this.Height - 1);

                //drawing menu item text
                miBrush.Color = ForeColor;
                int i;
                for (i = 0; i < iCount; i++)
                {
                    DrawItem(gr, i, -1);
                }
                // The first row is highlighted when the panel opens.
                selectedItemIndex = 0;
                // The border is shaded from the form's buffer colours along the panel's edges.
                Color[] colors = BitmapEx.GetEdgeColors(Parent.BufferImage, this.Left, this.Top, this.Width, this.Height);
                GraphicsEx.DrawRectangle(gr, colors, ColorTranslator.MenuColor, 0, 0, this.Width, this.Height, BorderMode.FixedSingle, this.Border.Edge);
            }
        }
        /// <summary>
        /// Keeps a panel inside the form along one axis. If it overruns, it is moved to end
        /// cDifMenu before the edge; if it then starts before the parent's start plus cDifMenu, it
        /// flips to the parent's other side, no closer than cDifMenu to the form edge. Pos 200,
        /// Size 100, form 240, cDifMenu 10 gives 240 - 100 - 10 = 130, which is kept when pPos is
        /// 50 because 130 is not below 60.
        /// </summary>
        private int GetMenuPos(int Pos, int Size, int pPos, int pSize, int fmSize, int cDifMenu)
        {
            if ((Pos + Size + cDifMenu) > fmSize)
            {
                Pos = Pos - (Pos + Size - fmSize) - cDifMenu;
                if (Pos < (pPos + cDifMenu))
                {
                    Pos = pPos - Size - cDifMenu;

                    if (Pos < cDifMenu)
                    {
                        Pos = cDifMenu;
                    }
                }
            }
            return Pos;
        }
        /// <summary>
        /// Paints into the given Graphics, highlighting selItem only when it equals
        /// selectedItemIndex, and re-enables arrow moves once drawn.
        /// </summary>
        private void RedrawFace(Graphics g, int selItem)
        {
            try
            {
                if (this.Visible)
                {
                    g.DrawImage(this.bmpFace, 0, 0);
                    DrawItem(g, selItem, selectedItemIndex);
                }
                canMove = true;
            }
            catch
            { }
        }
        /// <summary>
        /// Redraw one from two items
        /// </summary>
        private void RedrawFace(int prevItemIndex, int selectedItemIndex)
        {
            try
            {
                if (Visible)
                {
                    // Draws into the back buffer, which DrawItemAnim then blends and copies to the
                    // face.
                    using (Graphics g = Graphics.FromImage(this.BufferImage))
                    {
                        g.DrawImage(bmpFace, 0, 0);
                        DrawItem(g, prevItemIndex, prevItemIndex);
                        DrawItem(g, selectedItemIndex, selectedItemIndex);
                    }
                }
                canMove = true;
            }
            catch 
            { }
        }
        //drawing item with preset inf == -1 OR light item
        private void DrawItem(Graphics g, int itemIndex, int selItemIndex)
        {
            int fx = osx;
            int fy = osy + itemIndex * itemHeight;
            int fw = this.Width - 2 * fx;
            string s;
            if (itemIndex == popupMenu.MenuItems.Count)
            {
                s = "<<<";
            }
            else
            {
                // '&' mnemonic markers are dropped from the shown text.
                s = popupMenu.MenuItems[itemIndex].Text.Replace("&","");
            }
            #region check and draw selected item
            if (selItemIndex == itemIndex)
            {
                
                Color[] colors = BitmapEx.GetEdgeColors(this.BufferImage, 0, fy, this.Width, itemHeight);

                const int marginX = 0;
                Color fColor = itemIndex == popupMenu.MenuItems.Count || popupMenu.MenuItems[itemIndex].Enabled == true ? this.ForeColor : Color.Gray;
                GraphicsEx.DrawLabel(g, s, 1, 1, Font, fColor, BackColor, StringAlignment.Center, StringAlignment.Center, marginX, fy - 1, fw + 6 - marginX * 2, itemHeight + 2, 0, ColorTranslator.MenuColor, FillTypeEnum.GradientLabel, FillDirection.TopToBottom, false);
                GraphicsEx.DrawRectangle(g, colors, ColorTranslator.BorderColor, marginX, fy - 1, Width - marginX * 2, itemHeight + 2, BorderMode.Fixed3D, false);
                this.miBrush.Color = fColor;
            }
            #endregion
            else
            {
                Color bColor = itemIndex == popupMenu.MenuItems.Count || popupMenu.MenuItems[itemIndex].Enabled == true ? this.BackColor : Color.Gray;
                GraphicsEx.DrawLabel(g, s, 1, 1, Font, bColor, ColorTranslator.MenuColor, 
                    StringAlignment.Center, StringAlignment.Center, fx, fy, fw, itemHeight, 0, ForeColor, FillTypeEnum.GradientWheel, FillDirection.LeftToRight, false);
                miBrush.Color = bColor;
            }

            // The bottom-left label is the 1-based row number, with the last row labelled 0. A
            // submenu of 3 items shows 1, 2, 3 and 0 on "<<<", while a top-level panel of 3 shows
            // 1, 2, 0; these match the keys OnKeyPress accepts.
            s = (itemIndex + 1).ToString();
            if (this.IsLastItem(itemIndex))
            {
                s = "0";
            }
            // ">>" is measured only for the text height, to sit the number on the row's bottom.
            SizeF siz = g.MeasureString(">>", this.miFont);
            g.DrawString(s, this.miFont, miBrush, fx + 4, fy + itemHeight - siz.Height - 3);

            // The "<<<" row has no item, so it gets no submenu arrow or check dot.
            if (itemIndex < popupMenu.MenuItems.Count)
            {
                fx = fx + fw - 9;
                fy = fy + itemHeight - 14;
                if (popupMenu.MenuItems[itemIndex].MenuItems.Count > 0)
                {
                    g.FillPolygon(miBrush, new Point[] { new Point(fx, fy), new Point(fx, fy + 7), new Point(fx + 3, fy + 3), new Point(fx, fy) });
                }
                if (popupMenu.MenuItems[itemIndex].Checked == true)
                {
                    g.FillEllipse(miBrush, fx, fy, 5, 5);
                }
            }
        }

        /// <summary>
        /// Index of the row labelled 0: the last item at top level, or the "&lt;&lt;&lt;" row in a
        /// submenu.
        /// </summary>
        private int LastItemIndex
        {
            get
            {
                if (this.parentMenu == null)
                {
                    return popupMenu.MenuItems.Count - 1;
                }
                return popupMenu.MenuItems.Count;
            }
        }

        private bool IsLastItem(int index)
        {
            return index == LastItemIndex;
        }
        #endregion

        #region Activation item
        /// <summary>
        /// Acts on a row chosen by key or tap, and -1 hides this panel. An enabled item with
        /// subitems opens a child panel on Right, Return or a numeric key; an enabled leaf runs on
        /// Return or a numeric key, and Right on a leaf does nothing. Left, or a row without an
        /// item, goes back.
        /// </summary>
        private void ItemSelected(int selItem, Keys KeyCode)
        {
            if (this.selectedItemIndex != selItem)
            {
                this.selectedItemIndex = selItem;
            }

            if (selItem != -1)
            {
                // The "<<<" row has no MenuItem, so selectedItem is null and the else branch goes back.
                MenuItem selectedItem = selectedItemIndex < popupMenu.MenuItems.Count ? popupMenu.MenuItems[selectedItemIndex] : null;
                
                // activate submenus
                if (selectedItem != null && KeyCode != Keys.Left && popupMenu.MenuItems[selItem].Enabled)
                {
                    if (selectedItem.MenuItems != null && selectedItem.MenuItems.Count > 0 && 
                        (KeyCode == Keys.Right || KeyCode == Keys.Return || this.IsNumericKey(KeyCode)))
                    {
                        // As for the soft keys, the item's Popup and Click handlers run first.
                        wMenu.InvokeMenuPopup(selectedItem);
                        wMenu.InvokeMenuClick((Control)this.Parent, selectedItem);
                        this.childMenu = new wPopupMenu(this, this.Parent, this.ownerMenu);
                        this.childMenu.ShowMenu(selectedItem);
                        return;
                    }
                        
                    if (KeyCode == Keys.Return || IsNumericKey(KeyCode))
                    {
                        // The form is read before HideAll, which can dispose this panel, and the
                        // Click is raised only after every panel is gone.
                        Control pForm = (Control)this.Parent;
                        HideAll(this);
                        wMenu.InvokeMenuClick(pForm, selectedItem);
                        return;
                    }
                }
                else if (selectedItem == null || KeyCode == Keys.Left) // end of submenu; a disabled item does nothing
                {
                    // At the top level, going back focuses the form and OnLostFocus then hides the
                    // panel; a submenu hides itself through HideMenu.
                    if (this.parentMenu == null)
                    {
                        Parent.Focus(); 
                        return;
                    }
                    this.HideMenu();
                }
            }
            else
            {
                this.Visible = false;
                return;
            }
        }
        
        /// <summary>
        /// Widest item text in pixels with the panel's font, or -1 when there are no items or
        /// measuring fails.
        /// </summary>
        private int GetMaxWidth(MenuItem mi)
        {
            int maxW = -1;
            try
            {
                if (mi != null && mi.MenuItems != null)
                {
                    int w;
                    using (Graphics gr = this.CreateGraphics())
                    {
                        for (int i = 0; i < mi.MenuItems.Count;i++ )
                        {
                            w = Convert.ToInt32(gr.MeasureString(mi.MenuItems[i].Text, Font).Width);
                            if (w > maxW)
                            {
                                maxW = w;
                            }
                        }
                    }
                }
            }
            catch 
            { }
            return maxW;
        }
        #endregion

        /// <summary>
        /// Counts rows up from the bottom edge. With Height 294, osy 2 and itemHeight 58 there are
        /// 5 rows, and y 100 gives 4 - 191 / 58 = 1. A row's top pixel belongs to that row.
        /// </summary>
        private int GetItemAtPos(int y)
        {
            int iCount = (Height - osy) / itemHeight;
            if (y < osy)
            {
                return 0;
            }
            if (y > Height + osy)
            {
                return iCount - 1;
            }
            return iCount - 1 - (Height - osy - y - 1) / itemHeight;
        }

        #region Properties
        public int SelectedItemIndex 
        {
            get
            {
                return selectedItemIndex;
            }
            // Wraps out-of-range values: below 0 goes to LastItemIndex and past it goes to 0, so
            // Down on the "<<<" row of a 3-item submenu (index 3) goes to 0. DrawItemAnim stores
            // the new index after the redraw.
            set
            {
                if (value < 0)
                {
                    value = this.LastItemIndex;
                }
                if (value > this.LastItemIndex)
                {
                    value = 0;
                }

                DrawItemAnim(selectedItemIndex, value, cDifMenuW);
            }
        }
        public int ItemHeight
        {
            get { return itemHeight; }
            set { itemHeight = value; }
        }

        /// <summary>
        /// The face is built only when a different item with subitems is set.
        /// </summary>
        public MenuItem PopupMenu
        {
            get { return popupMenu; }
            set
            {
                if (value != popupMenu)
                {
                    popupMenu = value;
                    if (value != null && value.MenuItems != null && value.MenuItems.Count > 0)
                    {
                        CreateMenuFace();
                        this.Refresh();
                    }
                }
            }
        }
        #endregion

        #region Controll buildings
        /// <summary>
        /// Updates the back buffer for the move, blends it and copies it to the face, then stores
        /// the new index before Refresh repaints through DrawBackFace.
        /// </summary>
        private void DrawItemAnim(int prevItemIndex, int itemIndex, int bright)
        {
            RedrawFace(prevItemIndex, itemIndex);
            
            using (Graphics g = Graphics.FromImage(this.BufferImage))
            {
                if (this.FaceStyleInterface != null)
                {
                    FaceStyleInterface.DrawFace(g, this);
                }
                DrawAlphaBlend(g);
                this.BufferToFace();
            }
            selectedItemIndex = itemIndex;
            this.Refresh();
        }
        /// <summary>
        /// Blends the part of the snapshot under this panel's Bounds at the current Alpha; nothing
        /// is drawn at Alpha 0 or without a snapshot.
        /// </summary>
        protected void DrawAlphaBlend(Graphics g)
        {
            try
            {
                if (this.Alpha != 0 && this.AlphaBitmap != null)
                {
                    using (Bitmap bmpFace = GDI.GetBitmapRect(AlphaBitmap, this.Bounds, BackColor))
                    {
                        GraphicsEx.DrawAlphaBlend(g, bmpFace, Alpha, 0, 0);
                    }
                }
            }
            catch 
            {
                throw;
            }
        }
        /// <summary>
        /// With wControls.Effects off there is no fade, and Alpha goes straight to AlphaFront.
        /// </summary>
        private void StartAnimation()
        {
            try
            {
                if (wControls.Effects) 
                {
                    this.SetAlpha();
                    Thread t = new Thread(new ThreadStart(ThreadAnimation));
                    t.Start();
                }
                else
                {
                    this.Alpha = this.ownerMenu.AlphaFront;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Runs on a worker thread. Each of the thStepCnt steps is marshalled to the UI thread with
        /// Invoke, which waits for it to finish, and clamps Alpha to 0..255 before invalidating;
        /// errors are swallowed.
        /// </summary>
        private void ThreadAnimation()
        {
            Object thisLock = new Object();
            lock (thisLock)
            {
                try
                {
                    for (int i = 0; i < thStepCnt; i++)
                    {
                        EventHandler invoker = (sender2, e2) =>
                        {
                            int newAlpha = Alpha + thStep;
                            if (newAlpha < 0)
                            {
                                newAlpha = 0;
                            }
                            if (newAlpha > 255)
                            {
                                newAlpha = 255;
                            }
                            Alpha = (byte)newAlpha;

                            this.Invalidate();
                            return;
                        };
                        this.Invoke(invoker);
                    }
                }
                catch
                { }
            }
        }
        
        /// <summary>
        /// The item map and face are built before the panel is shown and focused; the focus raises
        /// OnGotFocus, which starts the fade.
        /// </summary>
        public void ShowMenu(MenuItem pmi)
        {
            this.CreateHTofMenu(pmi);
            this.PopupMenu = pmi;
            this.BringToFront();
            this.Show();
            this.Focus();
        }
        /// <summary>
        /// A top-level panel disposes itself; a submenu instead focuses its parent panel, whose
        /// OnGotFocus disposes this one.
        /// </summary>
        public void HideMenu()
        {
            this.ChildDispose(this.childMenu);//for more submenus
            if (this.parentMenu == null)
            {
                this.Dispose(true);
            }
            else
            {
                this.parentMenu.Focus();
            }
        }

        /// <summary>
        /// Walks up the chain, hiding each submenu and focusing its parent, then at the top level
        /// lets wMenu hide and dispose everything.
        /// </summary>
        public void HideAll(wPopupMenu child)
        {
            if (child.parentMenu != null)
            {
                child.Visible = false;
                child.parentMenu.Focus();
                this.HideAll(child.parentMenu);
            }
            else
            {
                ownerMenu.HideTopMenu();
            }

        }
        /// <summary>
        /// Disposes the deepest panel first, then each one above it, ending with childPanel.
        /// </summary>
        public void ChildDispose(wPopupMenu childPanel)
        {
            if (childPanel != null)
            {
                ChildDispose(childPanel.childMenu);
                childPanel.Dispose(true);
            }
        }
        /// <summary>
        /// Covers the top-row and keypad digits, which include the codes OnKeyPress passes for
        /// '0'-'9' and '`'-'i'.
        /// </summary>
        public bool IsNumericKey(Keys keyCode)
        {
            return ((keyCode >= Keys.D0 && keyCode <= Keys.D9) || (keyCode >= Keys.NumPad0 && keyCode <= Keys.NumPad9));
        }
        #endregion
    }
    #endregion
}
