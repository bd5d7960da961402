/*
 * Passes the control and input mode straight to InputModeEditor.SetInputMode; wTextBox calls it
 * for each edit field it creates.
 */
using System.Windows.Forms;
using Microsoft.WindowsCE.Forms;

namespace solneVo.Controls
{
    public class TextBoxHelper
    {
        public TextBoxHelper()
        {
        }

        #region Публичные функции

        public static void SetInputMode(Control ctrl, InputMode inputMode)
        {
            InputModeEditor.SetInputMode(ctrl, inputMode);
        }

        #endregion
    }
}
