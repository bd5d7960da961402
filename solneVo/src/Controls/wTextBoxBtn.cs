/*
 * Adds a "..." button at the right of wTextBox and raises ButtonClick when the button is clicked
 * or Enter is pressed in the edit field. The button is laid out at construction and again on every
 * resize, and the edit field is narrowed to leave room for it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace solneVo.Controls
{
    public class wTextBoxBtn : wTextBox
    {
        private wButtonImgGrd mButton;

        public event EventHandler ButtonClick;

        #region КОНСТРУКТОРЫ

        public wTextBoxBtn()
        {
            InitializeComponent();
        }

        ~wTextBoxBtn()
        {
            Dispose(false);
        }

        protected override void Dispose(bool disposing)
        {
            // The button is disposed only on a managed dispose; the base disposal then releases
            // the edit field.
            if (disposing && mButton != null)
            {
                mButton.Dispose();
                mButton = null;
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            mButton = new wButtonImgGrd();
            mButton.Location = new Point(Width - cBtnHeight, 3);
            mButton.Size = new Size(cBtnHeight - 2, Height - 6);
            mButton.Text = "...";
            mButton.Parent = this;
            mButton.Click += new EventHandler(OnButtonClick);
            this.MainKeyPress += new KeyPressEventHandler(m_TextBox_KeyPress);
            this.ResumeLayout();
        }

        /// <summary>
        /// Enter is marked handled, so the edit field does not process it after raising
        /// ButtonClick.
        /// </summary>
        void m_TextBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == (char)Keys.Return)
            {
                OnButtonClick(this, new System.EventArgs());
                e.Handled = true;
            }
        }

        protected virtual void OnButtonClick(object sender, EventArgs e)
        {
            // Raises ButtonClick with this control as sender, whichever object triggered it.
            if (ButtonClick != null) ButtonClick(this, new EventArgs());
        }
        #endregion


        #region Переопределенные функции
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            this.SuspendLayout();
            if (m_TextBox != null)
            {             
                // Runs after the base resize has set the field's width and narrows it further so
                // the field ends before the button.
                m_TextBox.Width = Width - cBtnHeight - 2;
            }
            mButton.Top = 3;
            mButton.Left = Width - cBtnHeight;
            mButton.Width = cBtnHeight - 2;
            mButton.Height = Height - 6;
            this.ResumeLayout();
        }
        #endregion          
    }
}
