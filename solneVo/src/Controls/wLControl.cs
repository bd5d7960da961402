/*
 * Draws a control's text as a label inside its client area, then draws its border over it. The
 * alignment properties choose where the text sits, and DifXY plus TextShift move it away from the
 * edges. Subclasses such as wTextBox build on this drawing and on the protected text field.
 */
using System.Drawing;
using solneVo.Drawing;

namespace solneVo.Controls
{    
    [System.ComponentModel.DesignTimeVisible(false)]
    public class wLControl : wControl
    {
        
        #region Вспомагательные переменные
        // Mono names the window it creates after Text and throws on null, so a control shown
        // before its Text is set hung the form: the text starts empty.
        protected string text = "";
        private StringAlignment textAlignment;
        private StringAlignment lineAlignment;        
        protected Point difXY = new Point(0,0);
        private Point textShift = new Point(0, 0);
        #endregion

        #region КОНСТРУКТОРЫ
        public wLControl() 
        {
            InitializeComponent();
        }

        private void InitializeComponent() 
        {
            TextAlignment = StringAlignment.Near;
            LineAlignment = StringAlignment.Center;
        }
        #endregion

        #region ОБЩИЕ СВОЙСТВА
        public StringAlignment TextAlignment 
        {
            get {return textAlignment;}
            set {textAlignment = value;}
        }
        
        public StringAlignment LineAlignment 
        {
            get {return lineAlignment;}
            set {lineAlignment = value;}
        }    
        #endregion

        #region ИНТЕРФЕЙСЫ репзультатов сдвига
       /// <summary>
       /// Inset that keeps the text clear of the border: FixedSingle gives 2,1 and Fixed3D gives
       /// 4,3. Any other mode returns the stored point unchanged, which starts at 0,0 unless the
       /// setter or an earlier mode changed it.
       /// </summary>
       protected virtual Point DifXY
        {
            get 
            {
                if (Border.Mode == BorderMode.FixedSingle) 
                {difXY.X = 2; difXY.Y = 1;}
                if (Border.Mode == BorderMode.Fixed3D) 
                {difXY.X = 4; difXY.Y = 3;}
                return difXY;
            }
            set { difXY = value; }
        }

        protected Point TextShift
        {
            get
            {
                return textShift; 
            }
            set
            {
                textShift = value; 
            }
        }
        #endregion

        #region ФУНКЦИИ ОТРИСОВКИ
       private void DrawText(Graphics g) 
       {
           // The text is moved right and down by TextShift plus DifXY; with a Fixed3D border and
           // no shift it starts 4 pixels in and 3 pixels down.
           if (Text != null)
                GraphicsEx.DrawString(g, Text, ClientRectangle, Font, ForeColor,
                                TextAlignment, LineAlignment, TextShift.X + DifXY.X, TextShift.Y + DifXY.Y);
       }

        protected override void DrawBackFace(Graphics g)
        {
            base.DrawBackFace(g);
            DrawText(g);
            // The border is drawn last so the text never paints over it.
            Border.DrawBorder(g, this);
        }        
        #endregion

        #region ДОПОЛНИТЕЛЬНЫЕ СВОЙСТВА
        /// <summary>
        /// Текст элемента управления 
        /// Return: текст
        /// </summary>
        public override string Text
        {
            get { return text; }
            set 
            {
                text = value;
                // Refresh repaints at once, so each assignment redraws the control.
                Refresh();
            }
        }
        #endregion
   
    }
}
