using System;

namespace solneVo.Mobile {
    /// <summary>
    /// The vibrator of a Windows Mobile device, which its notification LED driver exposes as LED 1.
    /// </summary>
    public static class Vibrate {
        private const int VibratorLed = 1;

        public static void Play() {
            Led.TurnOn(VibratorLed);
        }
        public static void Stop() {
            Led.TurnOff(VibratorLed);
        }
    }
}
