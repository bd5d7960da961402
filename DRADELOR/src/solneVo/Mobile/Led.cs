/*
 * Switches one notification LED on or off. It fills an NLED_SETTINGS_INFO with just the LED number
 * and the on/off value and passes it to NLedSetDevice under the settings-info id. The cycle and
 * timing fields stay zero, and the boolean result of NLedSetDevice is not checked.
 */
using System;
using System.Runtime.InteropServices;

namespace solneVo.Mobile {
    /// <summary>
    /// The notification LEDs of a Windows Mobile device, switched through coredll's NLedSetDevice.
    /// </summary>
    public static class Led {
        private const int NLED_SETTINGS_INFO_ID = 2;

        private const int OffOnBlinkOff = 0;
        private const int OffOnBlinkOn = 1;

        /// <summary>
        /// The field order matches the native NLED_SETTINGS_INFO, because the struct is passed by
        /// reference.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct NLED_SETTINGS_INFO {
            public int LedNum;
            public int OffOnBlink;
            public int TotalCycleTime;
            public int OnTime;
            public int OffTime;
            public int MetaCycleOn;
            public int MetaCycleOff;
        }

        [DllImport("coredll.dll")]
        private static extern bool NLedSetDevice(int nDeviceId, ref NLED_SETTINGS_INFO pInput);

        public static void TurnOn(int led) {
            SetLed(led, OffOnBlinkOn);
        }
        public static void TurnOff(int led) {
            SetLed(led, OffOnBlinkOff);
        }

        private static void SetLed(int led, int offOnBlink) {
            // A new struct starts with all fields zero, so only LedNum and OffOnBlink carry
            // values.
            NLED_SETTINGS_INFO info = new NLED_SETTINGS_INFO();
            info.LedNum = led;
            info.OffOnBlink = offOnBlink;
            NLedSetDevice(NLED_SETTINGS_INFO_ID, ref info);
        }
    }
}
