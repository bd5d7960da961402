using System;
using System.IO;

namespace DRADELOR {
    /// <summary>
    /// The Track represents a single voice in the drum mashine.
    /// Each track contains a number of ticks defining the rhythm of the
    /// voice.
    /// </summary>
    public class Track : IDisposable {
        /// <summary>
        /// Creates a track with initial settings.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="fileName"></param>
        /// <param name="mute"></param>
        public Track( string name, string fileName, bool mute ) {
            // Setting FileName loads the patch immediately. Pattern stays null until it is
            // assigned, and Length and GetBeat need it set.
            Name = name;
            FileName = fileName;
            Mute = mute;
            }
        /// <summary>
        /// Provides finally clean up
        /// </summary>
        ~Track() {
            Dispose();
            }
        /// <summary>
        /// Sweeps up resources like patch data.
        /// </summary>
        public void Dispose() {
            ReleasePatch();
            }
        /// <summary>
        /// GetBeat returns a patch reader of the beat if it is set
        /// </summary>
        /// <param name="beat">Which beat we are at right now</param>
        /// <returns>A Patch reader that can generate samples for the next beat (or null if no sample is available)</returns>
        public PatchReader GetBeat( int beat ) {
            PatchReader reader = null;
            // Same lock as the indexer setter, so a tick edit and a beat lookup never interleave.
            lock (this) {
                // The beat wraps by pattern length, so a running counter can be passed in; beat 19
                // on a 16-tick pattern reads tick 3. Pattern must be non-null and non-empty here.
                beat %= Pattern.Length;
                // Returns null when the tick is off or no patch is loaded.
                if (GetTick( beat ) && patch != null) {
                    reader = patch.GetReader();
                    }
                }
            return reader;
            }
        /// <summary>
        /// Gets the beat at index.
        /// </summary>
        /// <param name="index">Where to look beat up.</param>
        /// <returns>True if there was any beat at index.</returns>
        private bool GetTick( int index ) {
            if (Pattern != null && index < Pattern.Length) {
                // Only '1' triggers a hit; any other character is silent, and an index past the
                // end reads as false.
                return Pattern[index] == '1';
                }
            return false;
            }
        /// <summary>
        /// Sets the tick at a certain index
        /// </summary>
        /// <param name="index">The index where to place the new tick</param>
        /// <param name="tick">The state of the tick. True if it is to make a sound when played, false if it is supposed to be silent</param>
        private void SetTick( int index, bool tick ) {
            if (Pattern != null && index < Pattern.Length) {
                // Strings are immutable, so the pattern is rebuilt around the changed character.
                // For example, "1000" with index 2 set true becomes "10" + "1" + "0" = "1010". An
                // index past the end leaves the pattern unchanged.
                string left  = (index == 0)                 ? "" : Pattern.Substring( 0, index ),
                       right = (index == Pattern.Length - 1)? "" : Pattern.Substring( index + 1, Pattern.Length - index - 1 );
                Pattern = left + (tick ? "1" : "0") + right;
                }
            }

        /// <summary>
        /// Number of ticks.
        /// </summary>
        public int Length {
            get {
                return Pattern.Length;
                }
            }

        /// <summary>
        /// Use this to set or get the tick at the specified index. true
        /// means that the track if played on this beat.
        /// </summary>
        public bool this[ int ndx ] {
            get {
                return GetTick( ndx );
                }
            set {
                lock (this) {
                    SetTick( ndx, value );
                    }
                }
            }
        
        /// <summary>
        /// Retrieves and sets the data pattern.
        /// </summary>
        public string Pattern {
            get {
                return pattern;
                }
            set {
                pattern = value;
                }
            }

        /// <summary>
        /// Retrieves and sets the name of the track.
        /// </summary>
        public string Name {
            get {
                return name;
                }
            set {
                name = value;
                }
            }

        /// <summary>
        /// Retrieves and sets the filename of the PCM data.
        /// </summary>
        public string FileName {
            get {
                return fileName;
                }
            set {
                // Assigning the same name does nothing. A name whose file does not exist is
                // stored, but the previously loaded patch is kept.
                if (value != fileName) {
                    fileName = value;
                    if (File.Exists( fileName )) {
                        // The old patch is released before loading; if the Patch constructor
                        // throws, patch stays null while fileName already holds the new name.
                        ReleasePatch();
                        patch = new Patch( fileName );
                        }
                    }
                }
            }
        /// <summary>
        /// free the associated patch.
        /// </summary>
        private void ReleasePatch() {
            if (patch != null) {
                patch.Dispose();
                patch = null;
                }
            }
        /// <summary>
        /// test and set the mute status
        /// </summary>
        public bool Mute {
            get { return mute; }
            set { mute = value; }
            }
        #region Data
        private Patch patch;
        private string fileName, pattern, name;
        private bool mute;
        #endregion
    }
}
