// Stand-in for Microsoft.WindowsMobile.Status (Windows Mobile's system state notifications),
// which this machine lacks. Only the members the library calls.
using System;

namespace Microsoft.WindowsMobile.Status
{
    public enum SystemProperty
    {
        DisplayRotation
    }

    public class ChangeEventArgs : EventArgs
    {
        public ChangeEventArgs(object newValue)
        {
            NewValue = newValue;
        }

        public object NewValue { get; private set; }
    }

    public delegate void ChangeEventHandler(object sender, ChangeEventArgs args);

    /// <summary>
    /// Watches one system property. This machine's display does not rotate, so Changed is never
    /// raised.
    /// </summary>
    public class SystemState : IDisposable
    {
        public SystemState(SystemProperty property)
        {
            Property = property;
        }

        public SystemProperty Property { get; private set; }

        public event ChangeEventHandler Changed;

        /// <summary>
        /// Ends the watch; there is no notification to unregister here.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
