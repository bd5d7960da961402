/*
 * Wraps one Windows Media Player media item and describes stretches of it to play. wmpMedia reads
 * Duration and DurationString from the item, returning -1 and "00:00" once it is released or the
 * read fails. wmpInterval holds one stretch for wMPlayerBase.Play(list).
 */
using System;
using System.Runtime.InteropServices;

namespace solneVo.Audio
{
    public class wmpMedia : IDisposable
    {
        private global::WMPLib.IWMPMedia comIWMPMedia;

        public wmpMedia(global::WMPLib.IWMPMedia com)
        {
            this.comIWMPMedia = com;
        }
        /// <summary>
        /// Release all resources.
        /// </summary>
        ~wmpMedia()
        {
            this.Dispose();
        }
        /// <summary>
        /// This also runs from the finalizer. Failures are swallowed, and clearing the field turns
        /// later calls into no-ops.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (comIWMPMedia != null)
                {
                    //Release Resources
                    System.Runtime.InteropServices.Marshal.FinalReleaseComObject(comIWMPMedia);
                    GC.Collect();
                    comIWMPMedia = null;
                }

            }
            catch { }
        }

        public double Duration
        {
            get
            {
                try { if (comIWMPMedia != null) return comIWMPMedia.duration; else return -1; }
                catch { return -1; }
            }
        }
        public string DurationString
        {
            get
            {
                try { if (comIWMPMedia != null && comIWMPMedia.durationString != null) return comIWMPMedia.durationString; else return "00:00"; }
                catch { return "00:00"; }
            }
        }
    }

    /// <summary>
    /// Position and Duration are seconds of media. Duration 0 on a lone interval plays to the end,
    /// and a Repeat of 0 or less skips the interval.
    /// </summary>
    public class wmpInterval
    {
        /// <summary>
        /// Get or set media position.
        /// </summary>
        public double Position { get; set; }
        /// <summary>
        /// Get or set media duration.
        /// </summary>
        public double Duration { get; set; }
        /// <summary>
        /// Get or set Repetitions count.
        /// </summary>
        public int Repeat { get; set; }
    }
}
