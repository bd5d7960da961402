/*
 * Draws each row of the base list box. Selected rows use the focus-aware background with text in
 * BackColor, and other rows alternate between a tinted stripe and no fill, with text in ForeColor.
 * An optional ImageList icon is drawn left of the text with one colour keyed out, and an optional
 * line marks the bottom of each row. Item storage, selection and scrolling stay in wBaseListBox,
 * which calls OnDrawItem for every painted row.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using solneVo.Drawing;

namespace solneVo.Controls
{
    [System.ComponentModel.DesignTimeVisible(true)]
    public class wListBox : wBaseListBox
    {
        #region КОНСТРУКТОРЫ

        public wListBox():base()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            imageAttr = new ImageAttributes();
            m_Pen = new Pen(ForeColor);
            imgRect = new Rectangle();
            Border.Edge = true;
            Border.Mode = BorderMode.None;

            int HSLlight = -15;
            Color BkColor = solneVo.Drawing.ColorTranslator.BackColor;
            if (BkColor.R < -HSLlight && BkColor.G < -HSLlight && BkColor.B < -HSLlight) HSLlight *= -1;
            highlight = solneVo.Drawing.ColorTranslator.BrightColor(BkColor, HSLlight);            
        }

        /// <summary>
        /// Releases the pen that is reused for every row separator.
        /// </summary>
        ~wListBox()
        {
            if (m_Pen != null)
            {
                m_Pen.Dispose();
                m_Pen = null;
            }
        }
        #endregion
     
        #region Приватные свойства
        /// <summary>
        /// ImageList для отображения найденных компонентов
        /// </summary>
        protected ImageList imageList;

        /// <summary>
        /// Left gap before the icon and text, scaled for screen DPI; the text area also loses twice
        /// this gap, plus 2 pixels, on its right.
        /// </summary>
        protected int DRAW_OFFSET = GDI.GetDpiX(4);

        protected int Yoff = 1;

        private int YimgOff = 1;

        protected SolidBrush m_Brush = new SolidBrush(Color.White);

        private Color backgroundImageColor = Color.Transparent;

        private ImageAttributes imageAttr;
        private Rectangle imgRect;
        private Pen m_Pen;
        private Color highlight;

        #endregion

        #region ОБЩИЕ СВОЙСТВА

        public ImageList ImageList
        {
            get { return imageList; }
            set 
            {
                if (value != null)
                {
                    imageList = value;
                    imgRect.X = DRAW_OFFSET;
                    // Centres the icon vertically using the row height at the moment the list is
                    // assigned: a 40-pixel row and a 16-pixel icon give 12. A null value is
                    // ignored, so the current list stays.
                    YimgOff = (ItemHeight - imageList.ImageSize.Height)/2;
                    imgRect.Width = imageList.ImageSize.Width;
                    imgRect.Height = imageList.ImageSize.Height;
                }                
            }
        }

        private bool drawLine;
        
        public bool DrawLine
        {
            get { return drawLine; }
            set { drawLine = value; }
        }

        public Color BackgroundImageColor
        {
            get { return backgroundImageColor; }
            set { backgroundImageColor = value; }
        }

        /// <summary>
        /// Takes the top-left pixel as the image's transparent colour, reading it from a temporary
        /// copy that the finally block disposes.
        /// </summary>
        private Color GetBackgroundImageColor(Image image)
        {
            Color result = Color.Transparent;
            Bitmap img = new Bitmap(image);
            try
            {
                result = img.GetPixel(0, 0);
            }
            finally
            {
                img.Dispose();
            }
            return result;
        }
        #endregion
        #region Переопределенные функции
        protected override void OnDrawItem(Object sender, DrawItemEventArgs e)
        {
            try
            {
                ListBoxItem ItemToDraw = this[e.Index];
                if (ItemToDraw != null)
                {
                    Rectangle tmpRect = e.Bounds;
                    tmpRect.X += DRAW_OFFSET;                    
                    if (e.State == DrawItemState.Selected)
                    {
                        e.DrawBackground(this.Focused);
                        m_Brush.Color = BackColor;
                    }
                    else
                    {
                        // Even-indexed rows get the stripe colour and odd rows get no fill here,
                        // which gives alternating bands.
                        if ((e.Index % 2) == 0)
                        {
                            e.DrawBackground(highlight);
                        }
                        m_Brush.Color = ForeColor;
                    }
               
                    // рисуем картинку
                    if (ItemToDraw.ImageIndex > -1 && imageList != null && imageList.Images.Count > ItemToDraw.ImageIndex)
                    {
                        Bitmap image = (Bitmap)imageList.Images[ItemToDraw.ImageIndex];
                        if (image != null)
			{
                            // While BackgroundImageColor is left Transparent, the key comes from
                            // each image's corner pixel; SetColorKey then skips pixels of exactly
                            // that colour.
                            Color keyColor = (backgroundImageColor == Color.Transparent) ? GetBackgroundImageColor(image) : backgroundImageColor;
                            imageAttr.SetColorKey(keyColor, keyColor);                            
                            imgRect.Y = (tmpRect.Y + YimgOff)+1;
                            e.Graphics.DrawImage(image, imgRect, 0, 0, image.Width, image.Height,
                                GraphicsUnit.Pixel, imageAttr);
                            tmpRect.X += GraphicsEx.GetDpiX(e.Graphics, image.Width);
                            tmpRect.Width -= image.Width;
                        }
                    }

                    tmpRect.Y = tmpRect.Y + Yoff;
                    tmpRect.Height = tmpRect.Height - 2 * Yoff;
                    if (imageList != null)tmpRect.X += GraphicsEx.GetDpiX(e.Graphics, 2);
                    string text = ItemToDraw.Text;
                    StringFormat stringFormat = new StringFormat();
                    // When Text2 is empty the text is centred vertically; otherwise it is pinned
                    // to the top of the row.
                    if (ItemToDraw.Text2 == "")
                    {                        
                        stringFormat.LineAlignment = StringAlignment.Center;
                    }
                    else
                    {
                        stringFormat.LineAlignment = StringAlignment.Near;
                    }
                    tmpRect.Width -= DRAW_OFFSET * 2+2;
                    e.Graphics.DrawString(text, e.Font, m_Brush, tmpRect, stringFormat);

                    if (drawLine)
                    {
                        m_Pen.Color = ForeColor;
                        // The separator runs along the bottom edge of the row's full bounds and
                        // ignores the text offsets.
                        e.Graphics.DrawLine(m_Pen, 0, e.Bounds.Bottom, e.Bounds.Width, e.Bounds.Bottom);
                    }
                }

                base.OnDrawItem(sender, e);
            }
            catch(Exception ex)
            {
                throw ex;
            }
        }
        #endregion
        #region Методы
        public void Add(string txRes)
        {
            // The base Add selects the new item, so each string added this way becomes the
            // selection.
            this.Add(new ListBoxItem(txRes));
        }
        #endregion

    }
}
