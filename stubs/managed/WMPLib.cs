// Stand-in for Windows Media Player (WMPLib, the COM player control), which this machine lacks.
// Only the members the library calls. There is no sound: the player opens the file, reads its
// length and runs a clock through it, with the states and positions WMP reports.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace WMPLib
{
    /// <summary>
    /// Values as in the WMP SDK's wmp.h.
    /// </summary>
    public enum WMPOpenState
    {
        wmposUndefined = 0,
        wmposMediaOpen = 13
    }

    /// <summary>
    /// Values as in the WMP SDK's wmp.h.
    /// </summary>
    public enum WMPPlayState
    {
        wmppsUndefined = 0,
        wmppsStopped = 1,
        wmppsPaused = 2,
        wmppsPlaying = 3,
        wmppsReady = 10
    }

    public interface IWMPMedia
    {
        /// <summary>
        /// In seconds; 0 when the length is unknown.
        /// </summary>
        double duration { get; }
        string durationString { get; }
    }

    /// <summary>
    /// One media item. The length is known only for a RIFF WAVE file: the data chunk's size divided
    /// by the fmt chunk's average bytes per second. Any other file has duration 0 and, like a
    /// stream of unknown length, plays until it is stopped. A file that cannot be read is not
    /// Readable and has duration 0.
    /// </summary>
    class WMPMedia : IWMPMedia
    {
        public WMPMedia(string url)
        {
            try
            {
                using (var fs = new FileStream(url, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    Readable = true;
                    ReadWaveLength(new BinaryReader(fs));
                }
            }
            catch (Exception)
            {
                // Unreadable, or a header cut short: whatever was read stands.
            }
        }

        private double length;
        public bool Readable { get; private set; }
        /// <summary>
        /// False when the length could not be read from the file.
        /// </summary>
        public bool LengthKnown { get; private set; }

        private static string ReadId(BinaryReader r)
        {
            return Encoding.ASCII.GetString(r.ReadBytes(4));
        }

        private void ReadWaveLength(BinaryReader r)
        {
            var s = r.BaseStream;
            if (s.Length < 12 || ReadId(r) != "RIFF")
                return;
            r.ReadUInt32();
            if (ReadId(r) != "WAVE")
                return;
            uint avgBytesPerSec = 0;
            while (s.Position + 8 <= s.Length)
            {
                string id = ReadId(r);
                uint size = r.ReadUInt32();
                long next = s.Position + size + (size & 1);
                if (id == "fmt " && size >= 12)
                {
                    r.ReadUInt16(); // format tag
                    r.ReadUInt16(); // channels
                    r.ReadUInt32(); // samples per second
                    avgBytesPerSec = r.ReadUInt32();
                }
                else if (id == "data")
                {
                    if (avgBytesPerSec > 0)
                    {
                        length = (double)size / avgBytesPerSec;
                        LengthKnown = true;
                    }
                    return;
                }
                s.Position = next;
            }
        }

        public double duration
        {
            get { return length; }
        }

        public string durationString
        {
            get { return WindowsMediaPlayerClass.FormatTime(length, length); }
        }
    }

    /// <summary>
    /// The player. Setting URL opens the file at once (WMP does it asynchronously); the position
    /// runs on a clock while playing, and is worked out whenever it or the play state is read. At
    /// the end of the media the player rewinds and turns Stopped, or starts again from 0 in loop
    /// mode. Calls may come from any thread.
    /// </summary>
    public class WindowsMediaPlayerClass
    {
        private readonly object gate = new object();
        private string url = string.Empty;
        private WMPMedia media;
        private WMPOpenState open = WMPOpenState.wmposUndefined;
        private WMPPlayState state = WMPPlayState.wmppsUndefined;
        /// <summary>
        /// The position when the clock last started or was set; while playing, the clock's time
        /// since startTicks is added to it.
        /// </summary>
        private double basePosition;
        private long startTicks;
        private bool autoStartOn = true;
        private int volumeLevel = 50;
        private readonly Dictionary<string, bool> modes = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);

        public bool autoStart
        {
            get { lock (gate) return autoStartOn; }
            set { lock (gate) autoStartOn = value; }
        }

        public int volume
        {
            get { lock (gate) return volumeLevel; }
            set { lock (gate) volumeLevel = value; }
        }

        /// <summary>
        /// Setting it stops what plays and opens the new file: media open if the file can be read,
        /// otherwise no media. An opened file starts playing with autoStart, or waits Ready.
        /// </summary>
        public string URL
        {
            get { lock (gate) return url; }
            set
            {
                lock (gate)
                {
                    url = value ?? string.Empty;
                    media = url.Length > 0 ? new WMPMedia(url) : null;
                    basePosition = 0;
                    if (media != null && media.Readable)
                    {
                        open = WMPOpenState.wmposMediaOpen;
                        state = WMPPlayState.wmppsReady;
                        if (autoStartOn)
                            StartClock();
                    }
                    else
                    {
                        open = WMPOpenState.wmposUndefined;
                        state = WMPPlayState.wmppsUndefined;
                    }
                }
            }
        }

        /// <summary>
        /// The item for URL; null before any URL is set and after close.
        /// </summary>
        public IWMPMedia currentItem
        {
            get { lock (gate) return media; }
        }

        public WMPOpenState openState
        {
            get { lock (gate) return open; }
        }

        public WMPPlayState playState
        {
            get
            {
                lock (gate)
                {
                    Advance();
                    return state;
                }
            }
        }

        /// <summary>
        /// In seconds. Setting it while playing goes on playing from there; a value past the end
        /// ends the media.
        /// </summary>
        public double currentPosition
        {
            get
            {
                lock (gate)
                {
                    Advance();
                    return Position();
                }
            }
            set
            {
                lock (gate)
                {
                    if (!MediaOpen())
                        return;
                    basePosition = Math.Max(0, value);
                    startTicks = Stopwatch.GetTimestamp();
                    Advance();
                }
            }
        }

        /// <summary>
        /// MM:SS, or HH:MM:SS when the media is an hour or longer; empty without open media.
        /// </summary>
        public string currentPositionString
        {
            get
            {
                lock (gate)
                {
                    if (!MediaOpen())
                        return string.Empty;
                    Advance();
                    return FormatTime(Position(), media.duration);
                }
            }
        }

        /// <summary>
        /// Starts or resumes from the current position. Without open media it does nothing.
        /// </summary>
        public void play()
        {
            lock (gate)
            {
                Advance();
                if (!MediaOpen() || state == WMPPlayState.wmppsPlaying)
                    return;
                StartClock();
                Advance();
            }
        }

        /// <summary>
        /// Keeps the position; only a playing media pauses.
        /// </summary>
        public void pause()
        {
            lock (gate)
            {
                Advance();
                if (state != WMPPlayState.wmppsPlaying)
                    return;
                basePosition = Position();
                state = WMPPlayState.wmppsPaused;
            }
        }

        /// <summary>
        /// Rewinds to 0. Without open media it does nothing.
        /// </summary>
        public void stop()
        {
            lock (gate)
            {
                if (!MediaOpen())
                    return;
                basePosition = 0;
                state = WMPPlayState.wmppsStopped;
            }
        }

        /// <summary>
        /// Closes the media: no URL, no item, undefined states.
        /// </summary>
        public void close()
        {
            lock (gate)
            {
                url = string.Empty;
                media = null;
                basePosition = 0;
                open = WMPOpenState.wmposUndefined;
                state = WMPPlayState.wmppsUndefined;
            }
        }

        /// <summary>
        /// Mode names ("loop", "shuffle", ...) are not case sensitive; a mode never set is off.
        /// Loop starts the media again from 0 when it ends.
        /// </summary>
        public bool getMode(string bstrMode)
        {
            lock (gate)
            {
                bool on;
                return modes.TryGetValue(bstrMode, out on) && on;
            }
        }

        public void setMode(string bstrMode, bool varfMode)
        {
            lock (gate) modes[bstrMode] = varfMode;
        }

        private bool MediaOpen()
        {
            return open == WMPOpenState.wmposMediaOpen;
        }

        private void StartClock()
        {
            startTicks = Stopwatch.GetTimestamp();
            state = WMPPlayState.wmppsPlaying;
        }

        private double Position()
        {
            if (!MediaOpen())
                return 0;
            if (state != WMPPlayState.wmppsPlaying)
                return basePosition;
            return basePosition + (double)(Stopwatch.GetTimestamp() - startTicks) / Stopwatch.Frequency;
        }

        /// <summary>
        /// Brings the clock up to now: a playing media of known length that has reached its end
        /// rewinds and stops, or in loop mode goes on from the start.
        /// </summary>
        private void Advance()
        {
            if (state != WMPPlayState.wmppsPlaying || !media.LengthKnown)
                return;
            double pos = Position();
            double length = media.duration;
            if (pos < length)
                return;
            bool loop;
            if (modes.TryGetValue("loop", out loop) && loop && length > 0)
            {
                basePosition = pos % length;
                startTicks = Stopwatch.GetTimestamp();
            }
            else
            {
                basePosition = 0;
                state = WMPPlayState.wmppsStopped;
            }
        }

        /// <summary>
        /// Whole seconds as MM:SS, or HH:MM:SS when length is an hour or more.
        /// </summary>
        internal static string FormatTime(double seconds, double length)
        {
            var t = TimeSpan.FromSeconds(Math.Floor(Math.Max(0, seconds)));
            if (length >= 3600)
                return string.Format("{0:00}:{1:00}:{2:00}", (int)t.TotalHours, t.Minutes, t.Seconds);
            return string.Format("{0:00}:{1:00}", (int)t.TotalMinutes, t.Seconds);
        }
    }
}
