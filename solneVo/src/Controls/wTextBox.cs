/*
 * Shows its text as a painted label and, while the control has focus, overlays a borderless
 * TextBox for editing. Focus on the control creates that field, copies the text into it and moves
 * focus there; each edit is copied back into Text. When the field loses focus it is disposed and
 * the label is painted again. Up and Down key releases in the field can move focus to neighbouring
 * controls, and key presses are forwarded through MainKeyPress.
 */
using System;
using Microsoft.WindowsCE.Forms;
using System.Drawing;
using System.Windows.Forms;
using solneVo.Drawing;

namespace solneVo.Controls
{
    [System.ComponentModel.DesignTimeVisible(true)]
    public class wTextBox : wLControl
    {
        #region КОНСТРУКТОРЫ
        public wTextBox()
        {
            InitializeComponent();
            
        }

        ~wTextBox()
        {
            Dispose(false);
        }

        /// <summary>
        /// A managed dispose also tears down any live edit field; a finalizer call leaves it alone.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
                ReleaseMainControl();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.InputMode = InputMode.Default;
            TextAlignment = StringAlignment.Center;
            LineAlignment = StringAlignment.Center;
            firstFocus = true;
            this.ResumeLayout();
        }

        #endregion

        #region УПРАВЛЕНИЕ ТЕКСТОВЫМ ПОЛЕМ

        private void CreateMainControl()
        {
            if (m_TextBox == null)
            {
                m_TextBox = new TextBox();
                // Creating a field resets the key-release toggle, so the first key-up in a new
                // field never moves focus.
                firstFocus = false;
                m_TextBox.Location = new Point(1, 1);
                m_TextBox.BorderStyle = BorderStyle.None;
                m_TextBox.KeyPress += new KeyPressEventHandler(m_TextBox_KeyPress);
                m_TextBox.TextChanged += new EventHandler(m_TextBox_TextChanged);
                m_TextBox.KeyUp+=new KeyEventHandler(mTextBox_KeyUp);
                m_TextBox.GotFocus += new EventHandler(mTextBox_GotFocus);
                m_TextBox.LostFocus+=new EventHandler(mTextBox_LostFocus);
                m_TextBox.Font = Font;
                m_TextBox.Text = Text;
                // The input mode is applied only here, so changing InputMode affects the next
                // field created, not one already open.
                TextBoxHelper.SetInputMode(m_TextBox, inputMode);
                SetMainControlBound();
                m_TextBox.Parent = this;
                m_TextBox.Focus();
            }
        }

        void m_TextBox_TextChanged(object sender, EventArgs e)
        {
            // Each change in the field is copied into Text, which repaints the control.
            Text = m_TextBox.Text;
        }

   
        private void ReleaseMainControl()
        {
            if (m_TextBox != null)
            {
                // Cleared first: disposing the focused field raises its LostFocus, which releases again.
                TextBox textBox = m_TextBox;
                m_TextBox = null;
                textBox.Dispose();
            }
        }

        private void SetMainControlBound()
        {
            if (m_TextBox != null)
            {
                m_TextBox.Width = Width - 8;
                m_TextBox.Height = Height - 2;
                // The field is inset 4 pixels on each side and centred vertically: a 30-pixel-high
                // control gives a 28-pixel field at top 1.
                m_TextBox.Top = (Height - m_TextBox.Height) / 2;
                m_TextBox.Left = 4;
            }
        }
        #endregion
        #region Вспомагательные переменные

        protected TextBox m_TextBox;

        #endregion

        void m_TextBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (MainKeyPress != null) MainKeyPress(sender, e);
        }

        private void mTextBox_KeyUp(object sender, KeyEventArgs e)
        {
            if (firstFocus)
            {
                if (e.KeyCode == Keys.Up)
                {
                    SelectPrevControl();
                    e.Handled = true;
                }
                if (e.KeyCode == Keys.Down)
                {
                    e.Handled = true;
                    ((Control)Parent).SelectNextControl(this, true, true, false, true);
                }
            }
            // Navigation acts only on every second key-up because the flag flips on each release;
            // in a fresh field, Up or Down work on the second, fourth and later releases.
            firstFocus = !firstFocus;
        }

        /// <summary>
        /// Focus on the owner raises GotFocus, then creates the field and passes focus into it. When
        /// a field already exists, nothing more happens here.
        /// </summary>
        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            if (m_TextBox == null)
            {
                CreateMainControl();
                m_TextBox.Focus();
            }
        }

        private void mTextBox_GotFocus(object sender, EventArgs e)
        {
            // Loads the latest stored text whenever the field gains focus.
            m_TextBox.Text = text;
            this.Invalidate();
        }

        private void mTextBox_LostFocus(object sender, EventArgs e)
        {
            if (m_TextBox != null)
            {
                // The text is saved before the field is released, since the field is gone
                // afterwards.
                Text = m_TextBox.Text;
                ReleaseMainControl();
                this.Invalidate();
            }
        }

        #region ДОПОЛНИТЕЛЬНЫЕ СВОЙСТВА

        /// <summary>
        /// Устанавливает текст окна
        /// Set: текст окна
        /// </summary>
        public override string Text
        {
            get { return text; }
            set
            {
                // Null becomes an empty string before it reaches the base setter, which stores it
                // and repaints.
                if (value == null) value = "";
                base.Text = value;
            }
        }
        #endregion

        #region ФУНКЦИИ ОТРИСОВКИ
        protected override void DrawBackFace(Graphics g)
        {
            // Whatever the base drawing does to the text field, the value held before drawing is
            // put back.
            string textHelper = text;
            base.DrawBackFace(g);
            text = textHelper;
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            if (m_TextBox != null)
            {
                SetMainControlBound();
            }
        }
        #endregion

        #region Дополнительные переменные

        private InputMode inputMode;

        public InputMode InputMode
        {
            get { return inputMode; }
            set { inputMode = value; }
        }

        private bool firstFocus;
        #endregion
        

        
        public override bool Focused
        {
            get
            {
                if (m_TextBox != null)
                {

                    // Focus in the child edit field counts as focus on this control.
                    return base.Focused || m_TextBox.Focused;
                }
                else return base.Focused;
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            m_TextBox.Focus();
        }

        #region Событие нажатия клавиши в поле ввода
        /// <summary>
        /// Событие нажатия клавиши в поле ввода.
        /// </summary>
        public event KeyPressEventHandler MainKeyPress;

        #endregion


    }
}
