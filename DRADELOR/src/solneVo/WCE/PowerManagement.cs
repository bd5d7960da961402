using System;
using System.Runtime.InteropServices;

namespace solneVo.WCE {
    /// <summary>
    /// Keeps the device awake: each call restarts an idle timer.
    /// </summary>
    public static class PowerManagement {
        [DllImport("aygshell.dll", EntryPoint = "SHIdleTimerReset")]
        private static extern void SHIdleTimerResetNative();
        [DllImport("coredll.dll")]
        private static extern void SystemIdleTimerReset();

        /// <summary>
        /// Restarts the shell's idle timer (Windows Mobile's aygshell), which would otherwise turn
        /// to the Today screen or lock the device.
        /// </summary>
        public static void SHIdleTimerReset() {
            SHIdleTimerResetNative();
        }
        /// <summary>
        /// Restarts the system idle timer, which would otherwise turn the backlight off and suspend
        /// the device.
        /// </summary>
        public static void ResetSystemIdleTimer() {
            SystemIdleTimerReset();
        }
    }
}
