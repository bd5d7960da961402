using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;

namespace solneVo.Drawing
{
    /// <summary>
    /// The library's colours, and the colour names that wColorBox offers. Colours are stored as
    /// text: a colour with a name is written as that name, any other as #RRGGBB (or #AARRGGBB
    /// when it is not opaque), and ColorFromString reads both back.
    /// </summary>
    public static class ColorTranslator
    {
        private static readonly string[] names;

        static ColorTranslator()
        {
            // The web colours, Transparent first, in the order of KnownColor.
            List<string> list = new List<string>();
            for (KnownColor kc = KnownColor.Transparent; kc <= KnownColor.YellowGreen; kc++)
            {
                list.Add(kc.ToString());
            }
            names = list.ToArray();
        }

        /// <summary>
        /// Back colour of every wControl.
        /// </summary>
        public static Color BackColor
        {
            get { return SystemColors.Control; }
        }

        /// <summary>
        /// Fore colour of every wControl, and the border of a focused one.
        /// </summary>
        public static Color ForeColor
        {
            get { return SystemColors.ControlText; }
        }

        /// <summary>
        /// Face of selected and focused parts (selections, labels, arrows), drawn under text in
        /// BackColor.
        /// </summary>
        public static Color ControlFaceColor
        {
            get { return SystemColors.Highlight; }
        }

        private static Color menuColor = SystemColors.MenuText;

        /// <summary>
        /// Face of the popup menus, under item text in BackColor. A program sets it from its
        /// options; menus opened afterwards use it.
        /// </summary>
        public static Color MenuColor
        {
            get { return menuColor; }
            set { menuColor = value; }
        }

        public static Color BorderColor
        {
            get { return SystemColors.WindowFrame; }
        }

        /// <summary>
        /// The names wColorBox lists; ColorFromString reads each of them back.
        /// </summary>
        public static string[] Names
        {
            get { return names; }
        }

        /// <summary>
        /// Adds delta to R, G and B, each clamped to 0..255: a positive delta brightens, a
        /// negative one darkens. Alpha is kept.
        /// </summary>
        public static Color BrightColor(Color color, int delta)
        {
            return Color.FromArgb(color.A, Clamp(color.R + delta), Clamp(color.G + delta), Clamp(color.B + delta));
        }

        private static int Clamp(int value)
        {
            return value < 0 ? 0 : (value > 255 ? 255 : value);
        }

        /// <summary>
        /// A colour name (any known colour, case and surrounding spaces ignored) or #RRGGBB /
        /// #AARRGGBB. Anything else throws ArgumentException.
        /// </summary>
        public static Color ColorFromString(string text)
        {
            if (text == null)
            {
                throw new ArgumentNullException("text");
            }
            string s = text.Trim();
            uint argb;
            if (s.StartsWith("#") && (s.Length == 7 || s.Length == 9) &&
                uint.TryParse(s.Substring(1), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out argb))
            {
                if (s.Length == 7)
                {
                    argb |= 0xFF000000;
                }
                return Color.FromArgb(unchecked((int)argb));
            }
            foreach (KnownColor kc in Enum.GetValues(typeof(KnownColor)))
            {
                if (string.Compare(kc.ToString(), s, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return Color.FromKnownColor(kc);
                }
            }
            throw new ArgumentException("Unknown colour: " + text, "text");
        }

        /// <summary>
        /// The name of a named colour, otherwise #RRGGBB, or #AARRGGBB when alpha is not 255.
        /// </summary>
        public static string ColorToString(Color color)
        {
            if (color.IsKnownColor)
            {
                return color.ToKnownColor().ToString();
            }
            if (color.A == 255)
            {
                return string.Format("#{0:X2}{1:X2}{2:X2}", color.R, color.G, color.B);
            }
            return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", color.A, color.R, color.G, color.B);
        }
    }
}
