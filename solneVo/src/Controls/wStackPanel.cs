/*
 * Lays out the child controls in one row or one column, sorted by TabIndex, each time the panel is
 * resized. Every control gets the same size along the stack: the space left after the gaps divided
 * evenly, but no more than DefaultSize. Alignment places the group and each control across the
 * stack, and Stretch makes controls fill the cross direction. In a vertical stack Margin reserves
 * room on the left, and the panel itself paints only its parent's back color.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace solneVo.Controls
{
    /// <summary>
    /// Base class for stacked panels.
    /// </summary>
    [DesignTimeVisible(true)]
    public class wStackPanel : wControl
    {
        public wStackPanel()
        {
            this.InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.HorizontalSpace = 2;
            this.VerticalSpace = 2;
            this.Alignment = StringAlignment.Center;
            this.Stretch = false;
            this.Margin = 0;
            this.DefaultSize = solneVo.Drawing.GDI.ItemHeight;
        }

        /// <summary>
        /// Gets stack panel orientation.
        /// </summary>
        public virtual OrientationEnum Orientation { get; set; }
        /// <summary>
        /// Gets the controls alignment in container.
        /// </summary>
        protected virtual StringAlignment Alignment { get; set; }

        ///<summary>
        /// Gets or sets spaces between horizontal neigbour controls.
        ///</summary>
        public int HorizontalSpace { get; set; }
        ///<summary>
        /// Gets or sets spaces between vertical neigbour controls.
        ///</summary>
        public int VerticalSpace { get; set; }
        ///<summary>
        /// Gets or sets control stretch.
        ///</summary>
        public bool Stretch { get; set; }
        /// <summary>
        /// The upper limit for the computed ItemSize.
        /// </summary>
        protected int DefaultSize { get; set; }
        ///<summary>
        /// Gets or sets controls size.
        ///</summary>
        public virtual int ItemSize { get; set; }
        protected int Margin { get; set; }
        /// <summary>
        /// List.Sort is not stable, so controls with equal TabIndex can come out in any order.
        /// </summary>
        private static int CompareTabIndex(Control c1, Control c2)
        {
            if (c1.TabIndex == c2.TabIndex) return 0;
            else
                return c1.TabIndex < c2.TabIndex ? -1 : 1;
        }
        /// <summary>
        /// Copies the collection before sorting, so the order of the panel's own Controls is
        /// unchanged.
        /// </summary>
        public List<Control> GetTabSorted(Control.ControlCollection controls)
        {
            List<Control> list = new List<Control>();
            foreach (Control control in controls)
                list.Add(control);
            list.Sort(CompareTabIndex);
            return list;
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            try
            {
                // With no children the layout is skipped, which also keeps Controls.Count from
                // being zero in the divisions. A SuspendedLayout return happens before
                // SuspendLayout, so no ResumeLayout is owed.
                if (this.Controls.Count > 0)
                {
                    if (SuspendedLayout) return;
                    SuspendLayout();

                    // The panel's visibility follows its parent's on every layout (once it has one).
                    if (Parent != null)
                        Visible = ((Control)Parent).Visible;
                    try
                    {
                        if (Orientation == OrientationEnum.Horizontal)
                        {
                            // Example: Width 200, three controls and HorizontalSpace 2 give (200 −
                            // 8) / 3 = 64 unless DefaultSize is smaller. The group then takes 3·66
                            // = 198, so centred it starts at (200 − 198)/2 + 1 = 2.
                            ItemSize = (Width - HorizontalSpace * (Controls.Count + 1)) / Controls.Count;
                            if (ItemSize > DefaultSize) ItemSize = DefaultSize;
                            int totalItemsSize = Controls.Count * (ItemSize + HorizontalSpace);
                            int left = HorizontalSpace;
                            if (Alignment == StringAlignment.Center)
                                left = (Width - totalItemsSize) / 2 + HorizontalSpace / 2;
                            if (Alignment == StringAlignment.Far)
                                left = Width - totalItemsSize;
                            foreach (var ctrlItem in GetTabSorted(Controls))
                            {
                                int topItem = VerticalSpace;
                                ctrlItem.Left = left;
                                ctrlItem.Width = ItemSize;
                                left += ItemSize + HorizontalSpace;
                                // Stretch fills the height minus a VerticalSpace gap above and
                                // below; Center and Far then place each control by its own height.
                                if (this.Stretch)
                                    ctrlItem.Height = Height - 2 * VerticalSpace;
                                if (Alignment == StringAlignment.Center)
                                    topItem = (Height - ctrlItem.Height) / 2;
                                if (Alignment == StringAlignment.Far)
                                    topItem = Height - ctrlItem.Height - VerticalSpace;
                                ctrlItem.Top = topItem;
                            }
                        }
                        else
                            if (Orientation == OrientationEnum.Vertical)
                            {
                                ItemSize = (Height - VerticalSpace * (Controls.Count + 1)) / Controls.Count;
                                if (ItemSize > DefaultSize) ItemSize = DefaultSize;
                                int totalItemsSize = Controls.Count * (ItemSize + VerticalSpace);
                                int top = VerticalSpace;
                                if (Alignment == StringAlignment.Center)
                                    top = (Height - totalItemsSize) / 2 + VerticalSpace / 2;
                                if (Alignment == StringAlignment.Far)
                                    top = Height - totalItemsSize;

                                foreach (var ctrlItem in GetTabSorted(Controls))
                                {
                                    // Near starts at HorizontalSpace + Margin, while Center and
                                    // Far ignore Margin and place each control by its own width.
                                    // Stretch widens each control to end HorizontalSpace short of
                                    // the right edge.
                                    int leftItem = HorizontalSpace + Margin;
                                    ctrlItem.Top = top;
                                    ctrlItem.Height = ItemSize;
                                    top += ItemSize + VerticalSpace;
                                    if (this.Stretch)
                                        ctrlItem.Width = this.Width - 2 * HorizontalSpace - Margin;
                                    else
                                    {
                                        if (Alignment == StringAlignment.Center)
                                            leftItem = (Width - ctrlItem.Width) / 2;
                                        if (Alignment == StringAlignment.Far)
                                            leftItem = this.Width - ctrlItem.Width - HorizontalSpace;
                                    }
                                    ctrlItem.Left = leftItem;
                                }
                            }
                    }
                    finally
                    {
                        // Layout resumes even if positioning throws, and a visible panel takes
                        // focus after each layout.
                        ResumeLayout();
                        if (this.Visible)
                            this.Focus();
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Needs a parent, because the whole face is painted in the parent's back color.
        /// </summary>
        protected override void DrawBackFace(Graphics g)
        {
            // Clear the panel with parent back color
            g.Clear(Parent.BackColor);
        }
    }
}
