/*
 * Plays audio through the Windows Media Player COM object and adds a playlist on top. wMPlayerBase
 * owns the player in com, and its members forward to it and report failures through OnError and
 * the Error event. Each play starts two threads: one polls the open and play states every 50 ms to
 * raise the change events and notice a track's natural end, and the other plays a list of
 * position/duration intervals by seeking, resuming and pausing. wMPlayer keeps file paths and a
 * selected index, and when a track ends its OnPlayFinished override moves on with Next, following
 * Shuffle and Repeat.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace solneVo.Audio
{
    /// <summary>
    /// Represents WMPlayer.
    /// </summary>
    public class wMPlayerBase : wBasePlayer
    {
        /// <summary>
        /// The player that all members forward to; it is null after Dispose or a failed
        /// construction, which is why nearly every member tests it first.
        /// </summary>
        public global::WMPLib.WindowsMediaPlayerClass com;

        /// <summary>
        /// Initialize a new media player.
        /// </summary>
        public wMPlayerBase()
        {
            // autoStart is turned off so that assigning URL in FileName only loads a file and
            // playback waits for play. A failure leaves com null, and because no Error handler can
            // be attached yet, the exception is only kept in LastException.
            try
            {
                com = new global::WMPLib.WindowsMediaPlayerClass();
                com.autoStart = false;
                com.volume = 100;
            }
            catch (Exception ex)
            {
                OnError(ex);
            }
        }
        /// <summary>
        /// Release all resources.
        /// </summary>
        ~wMPlayerBase()
        {
            // Failures go to OnError instead of escaping, because an exception leaving a finalizer
            // ends the process.
            try
            {
                Dispose();
            }
            catch (Exception ex)
            {
                OnError(ex);
            }
        }
        /// <summary>
        /// Stop comes first so that stopped and thTerminated are set for the interval and polling
        /// loops before the media item and the COM player are released.
        /// </summary>
        public override void Dispose()
        {
            //Release Resources
            Stop();
            base.Dispose();
            try { releaseCOMObjects(); }
            catch (Exception ex)
            {
                OnError(ex);
            }
        }
        /// <summary>
        /// Disposes the media item before the player that produced it, then releases the COM
        /// reference and clears com so later calls see null and do nothing. A second call is a
        /// no-op.
        /// </summary>
        void releaseCOMObjects()
        {
            try
            {
                if (com != null)
                {
                    this.ReleaseCurrentMedia();
                    // Only a COM player is released through COM; a managed one just drops it.
                    if (System.Runtime.InteropServices.Marshal.IsComObject(com)) System.Runtime.InteropServices.Marshal.FinalReleaseComObject(com);
                    GC.Collect();
                    com = null;
                }

            }
            catch (Exception ex)
            {
                OnError(ex);
            }
        }


        private string fileName = string.Empty;
        /// <summary>
        /// True from the moment polling sees Playing until it sees Stopped; a Stopped state counts
        /// as a finished track only while this is set.
        /// </summary>
        private bool playing = false;
        private bool opened = false;
        /// <summary>
        /// Set by stop to end the polling loop, and reset by each poll thread as it starts.
        /// </summary>
        private bool thTerminated;
        /// <summary>
        /// The last states the poll thread reported; a change event fires when a live state differs
        /// from these.
        /// </summary>
        private global::WMPLib.WMPOpenState oldOpenState;
        private global::WMPLib.WMPPlayState oldPlayState;
        /// <summary>
        /// The current poll thread. Each play replaces it, and an older poll thread that finds it
        /// is no longer current leaves its loop.
        /// </summary>
        private System.Threading.Thread thPoll;
        /// <summary>
        /// Runs on its own thread and compares the cached states with the live ones every 50 ms, so
        /// change handlers run on this thread, not on the caller's. It ends once stop sets
        /// thTerminated, or once a later play has started another one (thPoll).
        /// </summary>
        private void thState()
        {
            try
            {
                this.thTerminated = false;
                while (!thTerminated && thPoll == System.Threading.Thread.CurrentThread)
                {
                    if (this.oldOpenState != this.OpenState)
                        comOpenStateChange(this.OpenState);
                    if (this.oldPlayState != this.PlayState)
                        comPlayStateChange(this.PlayState);
                    System.Threading.Thread.Sleep(50);
                }
            }
            catch (Exception ex)
            {
                // PlayState throws once Dispose has released the player during a pass; stop has
                // set thTerminated then, so this only ends the loop. Other failures are reported.
                if (!thTerminated)
                    this.OnError(ex);
            }
        }
        /// <summary>
        /// Handlers receive (old, new) before the cache is updated, so inside a handler
        /// oldOpenState still holds the previous state.
        /// </summary>
        private void comOpenStateChange(global::WMPLib.WMPOpenState newOpenState)
        {
            if (newOpenState == global::WMPLib.WMPOpenState.wmposMediaOpen)
                opened = true;
            if (this.openStateChange != null)
                this.openStateChange(this.oldOpenState, newOpenState);
            this.oldOpenState = newOpenState;
        }
        /// <summary>
        /// A natural end shows as Playing then Stopped with stopped false, and this raises
        /// PlayFinished. Stop sets stopped before the Stopped state arrives, so it raises nothing.
        /// </summary>
        private void comPlayStateChange(global::WMPLib.WMPPlayState newPlayState)
        {
            if (newPlayState == global::WMPLib.WMPPlayState.wmppsPlaying)
            {
                opened = false;
                playing = true;
            }
            if (this.playStateChange != null)
                this.playStateChange(this.oldPlayState, newPlayState);
            if (newPlayState == global::WMPLib.WMPPlayState.wmppsStopped)
            {
                if (playing && !stopped)
                    this.OnPlayFinished();
                playing = false;
            }

            this.oldPlayState = newPlayState;
        }

        /// <summary>
        /// Wraps com.currentItem for the loaded file and is replaced by each successful FileName
        /// change. After a release the disposed wrapper stays here, so its Duration reads -1.
        /// </summary>
        wmpMedia currentMedia = null;
        public wmpMedia CurrentMedia
        {
            get { return currentMedia; }
            set
            {
                currentMedia = value;
            }
        }

       

        /// <summary>
        /// Set by Stop and cleared by each interval thread as it starts; the interval loops check
        /// it on every 10 ms tick, and comPlayStateChange uses it to tell Stop from a natural end.
        /// </summary>
        protected bool stopped = false;
        private System.Collections.Generic.List<wmpInterval> thIntervals = null;
        /// <summary>
        /// Runs on its own thread after com.play; without intervals it only clears stopped. With
        /// intervals it pauses, restores the volume that Play(list) muted, and then either seeks
        /// and plays to the end (one interval with Duration 0) or plays each interval Repeat times
        /// in order. Example: [{Position 10, Duration 2, Repeat 2}] plays 10–12 s twice.
        /// </summary>
        private void thPlayPos()
        {
            try
            {
                stopped = false;
                if (thIntervals != null)
                {
                    Pause();
                    com.volume = (int)volume;
                    if (thIntervals.Count == 1 && thIntervals[0].Duration == 0)
                    {
                        Position = thIntervals[0].Position;
                        Resume();
                    }
                    else
                        foreach (var inter in thIntervals)
                            for (int j = 0; j < inter.Repeat; j++)
                                if (!stopped)
                                    PlayInterval(inter.Position, inter.Duration);
                }
            }
            catch (Exception ex)
            {
                this.OnError(ex);
            }
        }
        /// <summary>
        /// Waits dur*100 ticks of 10 ms, about dur seconds (1.5 gives 150 ticks), then pauses. Stop
        /// ends the wait and returns without pausing, since the player is already stopped. A dur of
        /// 0 or less pauses at once.
        /// </summary>
        private void PlayInterval(double pos, double dur)
        {
            this.Position = pos;
            this.Resume();
            for (int i = Convert.ToInt32(dur * 100); i > 0; i--)
            {
                if (this.stopped)
                {
                    return;
                }
                System.Threading.Thread.Sleep(10);
            }
            this.Pause();
        }

        private global::System.Exception lastException = null;
        public global::System.Exception LastException
        {
            get
            {
                return this.lastException;
            }
            private set
            {
                this.lastException = value;
            }
        }
        /// <summary>
        /// Handlers get empty EventArgs and read the cause from LastException. This may run on the
        /// poll thread, the interval thread or the caller's thread, and exceptions thrown by a
        /// handler are swallowed.
        /// </summary>
        protected void OnError(Exception ex)
        {
            try
            {
                LastException = ex;
                if (error != null) this.error(this, new EventArgs());
            }
            catch
            {
            }
        }
        /// <summary>
        /// Called from the poll thread on a natural end, and from the FileName setter when a file
        /// cannot be loaded.
        /// </summary>
        protected virtual void OnPlayFinished()
        {
            if (playFinished != null)
                this.playFinished(this, new EventArgs());
        }
        protected virtual void OnPlayStarted()
        {
            if (playStarted != null)
                this.playStarted(this, new EventArgs());
        }
        ///<summary>
        /// Get or set the current File name(with path).
        ///</summary>
        public override string FileName
        {
            get
            {
                return this.fileName;
            }
            set
            {
                try
                {
                    // A path that does not exist, or is already current, changes nothing.
                    // Otherwise stop runs, the old media wrapper is disposed before URL is
                    // replaced, and the new item is wrapped; with autoStart off the file is only
                    // loaded.
                    if (File.Exists(value) && fileName != value)
                    {
                        this.fileName = value;
                        this.stop();
                        this.ReleaseCurrentMedia();
                        com.URL = this.fileName;
                        this.CurrentMedia = new wmpMedia(com.currentItem);
                    }
                }
                catch
                {
                    // After a failure the path is kept anyway and the load is tried again without
                    // the existence check. If that also fails, PlayFinished is raised and the
                    // exception goes to the caller.
                    this.fileName = value;
                    try
                    {

                        this.ReleaseCurrentMedia();
                        com.URL = value;
                        this.CurrentMedia = new wmpMedia(com.currentItem);
                    }
                    catch (Exception ex)
                    {
                        OnPlayFinished();
                        throw ex;
                    }
                }

            }
        }
        /// <summary>
        /// The last known volume, 0–100. Volume answers from it when com is gone, and thPlayPos
        /// restores it after Play(list) mutes the player.
        /// </summary>
        private uint volume = 100;
        ///<summary>
        /// Get or set the volume. Values 0-100.
        ///</summary>
        public override uint Volume
        {
            get
            {
                try
                {
                    if (com != null)
                        volume = (uint)com.volume;
                    return volume;
                }
                catch { return volume; }
            }
            set
            {
                try
                {
                    if (value < 0)
                        value = 0;
                    // Values above 100 are cut to 100, so 150 becomes 100. The value is stored
                    // only while com exists.
                    if (value > 100)
                        value = 100;
                    if (com != null)
                    {
                        volume = value;
                        com.volume = (int)this.volume;
                    }
                }
                catch (Exception ex)
                {
                    OnError(ex);
                }
            }
        }
        /// <summary>
        /// Handler fields behind custom accessors; [MethodImpl(Synchronized)] locks the instance,
        /// the same lock wMPlayer.playSelected takes.
        /// </summary>
        private OpenStateChangeEventHandler openStateChange; //(WMPOpenState OldState,WMPOpenState NewState)
        public event OpenStateChangeEventHandler OpenStateChange
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                openStateChange += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                openStateChange -= value;
            }
        }
        private PlayStateChangeEventHandler playStateChange;
        public event PlayStateChangeEventHandler PlayStateChange
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                playStateChange += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                playStateChange -= value;
            }
        }

        private EventHandler error;
        ///<summary> Error event.
        ///</summary>
        public event EventHandler Error
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { error += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { error -= value; }
        }
        private EventHandler playFinished;
        ///<summary>
        /// Play finished event.
        ///</summary>
        public event EventHandler PlayFinished
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                playFinished += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                playFinished -= value;
            }
        }
        private EventHandler playStarted;
        public event EventHandler PlayStarted
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                playStarted += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                playStarted -= value;
            }
        }

        ///<summary>
        /// Get or set the loop mode of WmPlayer.
        ///</summary>
        public override bool Loop
        {
            get
            {
                try { if (com != null) return com.getMode("LOOP"); else return false; }
                catch { return false; }
            }
            set
            {
                try { if (com != null) com.setMode("LOOP", value); }
                catch (Exception ex)
                {
                    OnError(ex);
                }
            }
        }
        ///<summary>
        /// Get or set shuffle mode.
        ///</summary>
        public virtual bool Shuffle
        {
            // wMPlayer.Next and Prev read this to jump to a random entry instead of a neighbour.
            get
            {
                try { if (com != null) return com.getMode("SHUFFLE"); else return false; }
                catch { return false; }
            }
            set
            {
                try { if (com != null) com.setMode("SHUFFLE", value); }
                catch (Exception ex)
                {
                    OnError(ex);
                }
            }
        }
        ///<summary>
        /// Wmplayer open state.
        ///</summary>
        public global::WMPLib.WMPOpenState OpenState
        {
            get
            {
                try
                {
                    if (com != null)
                        return com.openState;
                    else
                        return global::WMPLib.WMPOpenState.wmposUndefined;
                }
                catch { return WMPLib.WMPOpenState.wmposUndefined; }
            }
        }
        ///<summary>
        /// Wmplayer state.
        ///</summary>
        public global::WMPLib.WMPPlayState PlayState
        {
            // Unlike OpenState, a failed read throws rather than returning wmppsUndefined, and
            // that exception ends the loop in thState.
            get
            {
                try
                {
                    if (com != null)
                        return com.playState;
                    else
                        return global::WMPLib.WMPPlayState.wmppsUndefined;
                }
                catch { throw new Exception("WMPPlayState.wmppsUndefined"); }
            }
        }

        ///<summary>
        /// Play FileName.
        ///</summary>
        public override void Play()
        {
            // Clearing the interval list makes the interval thread only reset stopped, so playback
            // runs on from where the player is.
            try
            {
                this.thIntervals = null;
                this.play();
            }
            catch (Exception ex)
            {
                this.OnError(ex);
            }
        }
        /// <summary>
        /// The new poll thread becomes current in thPoll, which ends any earlier one. com.play is
        /// called before the interval thread starts, so that thread's first Pause comes after
        /// playback has begun.
        /// </summary>
        private void play()
        {
            try
            {
                if (com != null)
                {
                    System.Threading.Thread th = thPoll = new System.Threading.Thread(thState);
                    // After a track ends the loop goes on until stop, so it must not keep the
                    // process alive.
                    th.IsBackground = true;
                    th.Start();
                    th = new System.Threading.Thread(thPlayPos);
                    this.com.play();
                    th.Start();
                    this.OnPlayStarted();
                }
            }
            catch (Exception ex) { this.OnError(ex); }
        }
        /// <summary>
        /// Unlike Stop, this does not set stopped; FileName calls this form. If com.stop throws,
        /// thTerminated keeps its old value.
        /// </summary>
        private void stop()
        {
            try { if (com != null) this.com.stop(); thTerminated = true; }
            catch (Exception ex) { this.OnError(ex); }
        }
        /// <summary>
        /// Plays duration seconds from position, once; a duration of 0 plays from position to the
        /// end of the file.
        /// </summary>
        public void Play(double position, double duration)
        {
            List<wmpInterval> intervals = new List<wmpInterval>(1);
            var interval = new wmpInterval() { Position = position, Duration = duration, Repeat = 1 };
            intervals.Add(interval);
            Play(intervals);
        }
        /// <summary>
        /// The player is muted so that the moment between com.play and the interval thread's Pause
        /// and seek is silent. com must exist, because this member does not test it.
        /// </summary>
        public void Play(System.Collections.Generic.List<wmpInterval> list)
        {
            this.thIntervals = list;
            com.volume = 0;
            this.play();
        }
        private void ReleaseCurrentMedia()
        {
            if (CurrentMedia != null)
                CurrentMedia.Dispose();
        }

        ///<summary>
        /// Stop wmplayer.
        ///</summary>
        public override void Stop()
        {
            // stopped is set before the player stops, so the resulting Stopped state is not taken
            // as a natural end and the interval loops quit at their next tick.
            try
            {
                base.Stop();
                this.stopped = true;

                this.stop();
            }
            catch (Exception ex)
            {
                OnError(ex);
            }
        }
        ///<summary>
        /// Close wmplayer.
        ///</summary>
        public override void Close()
        {
            try
            {
                this.Stop();
                if (com != null) com.close();
            }
            catch (Exception ex)
            {
                OnError(ex);
            }
        }
        ///<summary>
        /// Pause wmplayer.
        ///</summary>
        public void Pause()
        {
            try
            {
                if (com != null)
                    com.pause();
            }
            catch (Exception ex) { OnError(ex); }
        }
        ///<summary>
        /// Resume wmplayer.
        ///</summary>
        public void Resume()
        {
            // Calls com.play again, which continues from the current position; the interval code
            // uses it after a seek.
            try
            {
                if (com != null)
                    com.play();
            }
            catch (Exception ex) { OnError(ex); }
        }
        public string PositionString
        {
            get
            {
                try { if (com != null && com.currentPositionString != null) return com.currentPositionString; else return "00:00"; }
                catch { return "00:00"; }
            }
        }
        /// <summary>
        /// Seconds into the current media, or 0 without a player or on failure. Failed seeks are
        /// dropped without reaching OnError.
        /// </summary>
        public double Position
        {
            get
            {
                try { if (com != null) return com.currentPosition; else return 0; }
                catch { return 0; }
            }
            set
            {
                try { if (com != null) com.currentPosition = value; }
                catch
                {
                }
            }
        }
    }
    public class wMPlayer:wMPlayerBase
    {
        public wMPlayer()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Repeat starts on, so Next after the last entry wraps to the first.
        /// </summary>
        private void InitializeComponent()
        {
            this.PlayList = new List<string>(0);
            Repeat = true;
        }

        public override void Dispose()
        {
            base.Dispose();
        }

        /// <summary>
        /// Runs under lock(this), so threads calling Next at the same time take turns. base.Play is
        /// the wMPlayerBase one, since wMPlayer.Play would lead back here. With an empty list the
        /// current file plays again, and a bad index is reported through OnError.
        /// </summary>
        private void playSelected()
        {
            lock (this)
            {
                try
                {
                    Stop();
                    if (this.PlayList.Count > 0)
                        this.FileName = PlayList[SelectedIndex];
                    base.Play();
                }
                catch (Exception ex) { this.OnError(ex); }
            }
        }
        /// <summary>
        /// Any index can come up, the current one included.
        /// </summary>
        private void PlayRandom()
        {
            if (this.PlayList.Count > 0)
            {
                Random rnd = new Random(Environment.TickCount);
                this.SelectedIndex = rnd.Next(0, this.PlayList.Count);
                this.playSelected();
            }
        }
        /// <summary>
        /// Next runs on a new thread instead of the poll thread that got here; the poll thread
        /// finishes its pass and leaves its loop once Next's play replaces thPoll. A file that
        /// FileName fails to load also leads here.
        /// </summary>
        protected override void OnPlayFinished()
        {
            base.OnPlayFinished();
            System.Threading.Thread th = new System.Threading.Thread
                (delegate()
                {
                    this.Next();
                });
            th.Start();
        }


        private bool repeat;
        public bool Repeat
        {
            get
            {
                return repeat;
            }
            set
            {
                repeat = value;
            }
        }

        private int selectedIndex = 0;
        public int SelectedIndex
        {
            get
            {
                return this.selectedIndex;
            }
            set
            {
                this.selectedIndex = value;
            }
        }

        /// <summary>
        /// A path that no longer exists leaves the previous file loaded in FileName, and
        /// playSelected then plays that file again.
        /// </summary>
        private System.Collections.Generic.List<string> playList;
        public  System.Collections.Generic.List<string> PlayList
        {
            get
            {
                return this.playList;
            }
            set
            {
                this.playList = value;
            }
        }

        ///<summary>
        /// Play wmplayer.
        ///</summary>
        public override void Play()
        {
            if (this.PlayList.Count > 0)
            {
                this.Play(SelectedIndex);
                return;
            }
            base.Play();
        }
        /// <summary>
        /// Turns the player's own looping off so each track ends in a Stopped state and
        /// PlayFinished can advance the list. An index at or past the end does nothing.
        /// </summary>
        public void Play(int startIndex)
        {
            if (this.PlayList.Count > 0 && startIndex < this.PlayList.Count)
            {
                Loop = false;
                this.SelectedIndex = startIndex;
                this.playSelected();
            }
        }
        /// <summary>
        /// Patterns separated by '|', each passed to Directory.GetFiles; an empty pattern matches
        /// every file.
        /// </summary>
        public static string Filter = "*.wav|*.wma|*.mp3";
        /// <summary>
        /// Generate new PlayList.
        /// </summary>
        /// <param name="directory"> Path to music directory.</param>
        /// <param name="subDir"> Include subdirectories.</param>
        /// <param name="random"> Radom mode.</param>
        /// <returns></returns>
        public static List<string> GeneratePlayList(string directory, bool subDir, bool random)
        {
            // A missing directory gives an empty list. In random mode each step moves one randomly
            // chosen path from those left into the output, so every file appears once; e.g. [a, b,
            // c] with draws 1, 0, 0 gives [b, a, c].
            var output = new List<string>(0);
            if (Directory.Exists(directory))
            {
                var list = new List<string>(0);
                GetFiles(directory, Filter, subDir, ref list);
                if (random)
                {
                    Random rnd = new Random(Environment.TickCount);
                    int l = list.Count;
                    for (int i = 0; i < l; i++)
                    {
                        int j = rnd.Next(0, list.Count);
                        output.Add(list[j]);
                        list.RemoveAt(j);
                    }
                }
                else
                    output.AddRange(list);
            }
            return output;
        }
        /// <summary>
        /// Get matched files.
        /// </summary>
        /// <param name="path"> </param>
        /// <param name="filter"> Files filter.</param>
        /// <param name="subFolders"> Include subfolders.</param>
        /// <param name="res"> Result.</param>
        ///  <seealso cref="solneVo.Audio.wMPlayer.GeneratePlayList(System.String,System.Boolean,System.Boolean)"/>
        private static void GetFiles(string path, string filter, bool subFolders, ref List<string> res)
        {
            string[] ss;
            // Directory.GetFiles runs once per pattern, so a file matching two patterns is added
            // twice and files come grouped by pattern. A null or empty filter takes every file,
            // and subfolders are walked depth-first after the folder's own files.
            if (!string.IsNullOrEmpty(filter))
            {
                var patterns = filter.Split('|');
                foreach (var pattern in patterns)
                {
                    if (pattern == "") ss = Directory.GetFiles(path);
                    else ss = Directory.GetFiles(path, pattern.Trim());
                    res.AddRange(ss);
                }
            }
            else
            {
                ss = Directory.GetFiles(path);
                res.AddRange(ss);
            }
            if (subFolders)
            {
                ss = Directory.GetDirectories(path);
                foreach (var d in ss)
                {
                    GetFiles(d, filter, true, ref res);
                }
            }
        }
        /// <summary>
        /// Stop comes first, so at the first entry without Shuffle or Repeat playback just stays
        /// stopped. With Repeat it wraps to the last entry; with an empty list that index is -1,
        /// which playSelected never reads.
        /// </summary>
        public void Prev()
        {
            this.Stop();
            if (this.Shuffle)
                this.PlayRandom();
            else if (this.SelectedIndex > 0)
            {
                this.SelectedIndex--;
                this.playSelected();
            }
            else if (this.Repeat)
            {
                this.SelectedIndex = this.PlayList.Count - 1;
                this.playSelected();
            }
        }
        /// <summary>
        /// With an empty list and Repeat on, index 0 is never read and the current file plays
        /// again, so a lone FileName repeats after each natural end.
        /// </summary>
        public void Next()
        {
            this.Stop();
            if (this.Shuffle)
                this.PlayRandom();
            else if (this.SelectedIndex < this.PlayList.Count - 1)
            {
                this.SelectedIndex++;
                this.playSelected();
            }
            else if (this.Repeat)
            {
                this.SelectedIndex = 0;
                this.playSelected();
            }
        }
    }
}
