// Stand-in for Microsoft.WindowsCE.Forms (the .NET Compact Framework's Windows CE forms
// assembly), which this machine lacks. Only the members the library calls.
using System;
using System.Windows.Forms;

namespace Microsoft.WindowsCE.Forms
{
    /// <summary>
    /// Sets the soft input panel's mode for a control. There is no soft input panel here, so the
    /// mode has nothing to act on.
    /// </summary>
    public static class InputModeEditor
    {
        public static void SetInputMode(Control control, Enum mode)
        {
        }
    }
}
