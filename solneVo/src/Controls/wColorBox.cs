/*
 * Combo box of the names in ColorTranslator.Names that paints its background in the chosen colour.
 * Picking an item converts its text to BackColor. Setting Color works the other way and selects
 * the item whose name matches.
 */
using System;
using System.Collections.Generic;
using solneVo.Drawing;

namespace solneVo.Controls
{
    public class wColorBox : wComboBox
    {
        public wColorBox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Setting SelectedIndex to 0 after subscribing fires the handler once, so the first colour
        /// is painted at start if the name list is not empty.
        /// </summary>
        private void InitializeComponent()
        {
            Items.AddRange(ColorTranslator.Names);
            SelectedIndexChanged += new EventHandlerSelectedIndexChanged(ColorBoxSelectedIndexChanged);
            SelectedIndex = 0;
        }

        private void ColorBoxSelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // Any exception from the conversion is swallowed, and BackColor keeps its previous
                // colour.
                BackColor = ColorTranslator.ColorFromString(Text);
            }
            catch { }
        }

        public System.Drawing.Color Color
        {
            get
            {
                return BackColor;
            }
            set
            {
                BackColor = value;
                for (int i = 0; i < Items.Count; i++)
                {
                    // Names are compared trimmed and in lower case. With no match the selection
                    // stays, and with several matches the last one wins.
                    if (Items[i].ToString().ToLower().Trim() == ColorTranslator.ColorToString(value).ToLower().Trim())
                    {
                        SelectedIndex = i;
                    }
                }
            }
        }
    }
}
