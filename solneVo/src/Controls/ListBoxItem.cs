namespace solneVo.Controls
{
    /// <summary>
    /// One row of a wBaseListBox: its text, a second line, and the image it shows (-1 for none).
    /// </summary>
    public class ListBoxItem
    {
        public ListBoxItem(string text)
        {
            Text = text;
            Text2 = "";
            ImageIndex = -1;
        }

        public string Text { get; set; }

        public string Text2 { get; set; }

        public int ImageIndex { get; set; }
    }
}
