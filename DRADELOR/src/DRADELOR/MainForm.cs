/*
 * Runs a drum-pattern sequencer window: a beat grid (plMain), a sorted pattern list, a
 * bar-position strip and a BPM control, all driven by one RythmMachineApp with a WaveOutPlayer as
 * its audio service. OnLoad loads DradelorSettings, builds the machine around the grid and selects
 * the last used pattern. Every later pattern switch goes through cbPatterns_SelectedIndexChanged,
 * which stops playback, writes the old pattern, loads the new one and resumes if it had been
 * playing. Starting and stopping go through PlayStop, and the edit/play layout goes through
 * PlayMode. On close, playback stops, the pattern is written, and the selected index and settings
 * are saved.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using solneVo;
using solneVo.Audio;
using solneVo.Controls;
using solneVo.Dialogs;
using solneVo.WCE;

using MenuItem = System.Windows.Forms.MenuItem;


namespace DRADELOR
{
    /// <summary>
    /// BufferImage, used in OnLoad, is not declared in this class, so it comes from wForm or one of
    /// its bases.
    /// </summary>
    public class MainForm : wForm
    {
        #region Components
        private MainMenu mainMenu;
		private wMenu mnMain;

		private MenuItem miHelp;
		private MenuItem miAbout;
		private MenuItem miHelpX;
        MenuItem miExit;
        MenuItem miSettings;
        MenuItem miOptions;
        MenuItem miNewOptions;
        MenuItem miRemove;
		private System.Windows.Forms.Timer trMain;

        MenuItem miMenu;
        MenuItem miEditMode;
        MenuItem miSounds;
        MenuItem miClearTrack;
        MenuItem miClearTracks;
        MenuItem miActivateAll;
        MenuItem miMuteAll;
        MenuItem miButtons;
        MenuItem miNewEmpty;
        MenuItem miNewClone;
        wComboBox cbPatterns;
        Controls.BarControl barControl1;
        Controls.BeatControl plMain;
        MenuItem miPlay;
        wValueControl vcBpm;
        MenuItem miPattern;
        MenuItem miTrack;
        #endregion

        /// <summary>
        /// Created in OnLoad and used by nearly every handler. It exposes the mixer (BPM, volume,
        /// tick event), the playing state, the tick count and the current pattern's Settings.
        /// </summary>
        private Rhythm.RythmMachineApp mMachine;
        /// <summary>
        /// Loaded in OnLoad from Dradelor.Settings in the startup folder. It holds the hotkeys, the
        /// menu colour and LastPatternIndex, and is saved by OnClosed and by the Options and
        /// Buttons dialogs.
        /// </summary>
        DradelorSettings dradelorSettings;
        #region constructor

		public MainForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

            // Border.Edge is set here because InitializeComponent does not touch Border.
            this.vcBpm.Border.Edge = true;
            this.cbPatterns.Border.Edge = true;
		}

        #endregion
        #region destructor


        protected override void Dispose( bool disposing )
        {
            // mMachine is null if the form is disposed before OnLoad has run.
            base.Dispose(disposing);
            if (mMachine != null)
            {
                // The machine is released after the base form has disposed its own resources.
                mMachine.Dispose();
            }
        }
		#endregion



		#region InitializeComponent
		/// <summary>
		/// Builds a two-entry menu bar: Play, and Menu with the Edit mode, Pattern, Options,
		/// Buttons, Help and Exit submenus. It creates the docked controls: the pattern list at the
		/// top, the bar and BPM control at the bottom, and the grid filling the rest. It also
		/// starts the keep-awake timer and hooks every handler. vcBpm is limited to 1..500 and
		/// starts at 10.
		/// </summary>
		private void InitializeComponent()
		{
            this.mainMenu = new System.Windows.Forms.MainMenu();
            this.miPlay = new System.Windows.Forms.MenuItem();
            this.miMenu = new System.Windows.Forms.MenuItem();
            this.miEditMode = new System.Windows.Forms.MenuItem();
            this.miPattern = new System.Windows.Forms.MenuItem();
            this.miNewOptions = new System.Windows.Forms.MenuItem();
            this.miNewEmpty = new System.Windows.Forms.MenuItem();
            this.miNewClone = new System.Windows.Forms.MenuItem();
            this.miRemove = new System.Windows.Forms.MenuItem();
            this.miSettings = new System.Windows.Forms.MenuItem();
            this.miSounds = new System.Windows.Forms.MenuItem();
            this.miTrack = new System.Windows.Forms.MenuItem();
            this.miActivateAll = new System.Windows.Forms.MenuItem();
            this.miMuteAll = new System.Windows.Forms.MenuItem();
            this.miClearTrack = new System.Windows.Forms.MenuItem();
            this.miClearTracks = new System.Windows.Forms.MenuItem();
            this.miOptions = new System.Windows.Forms.MenuItem();
            this.miButtons = new System.Windows.Forms.MenuItem();
            this.miHelp = new System.Windows.Forms.MenuItem();
            this.miAbout = new System.Windows.Forms.MenuItem();
            this.miHelpX = new System.Windows.Forms.MenuItem();
            this.miExit = new System.Windows.Forms.MenuItem();
            this.plMain = new DRADELOR.Controls.BeatControl();
            this.mnMain = new solneVo.Controls.wMenu();
            this.trMain = new System.Windows.Forms.Timer();
            this.cbPatterns = new solneVo.Controls.wComboBox();
            this.barControl1 = new DRADELOR.Controls.BarControl();
            this.vcBpm = new solneVo.Controls.wValueControl();
            this.SuspendLayout();
            // 
            // mainMenu
            // 
            this.mainMenu.MenuItems.Add(this.miPlay);
            this.mainMenu.MenuItems.Add(this.miMenu);
            // 
            // miPlay
            // 
            this.miPlay.Text = "Play";
            this.miPlay.Click += new System.EventHandler(this.miPlay_Click);
            // 
            // miMenu
            // 
            this.miMenu.MenuItems.Add(this.miEditMode);
            this.miMenu.MenuItems.Add(this.miPattern);
            this.miMenu.MenuItems.Add(this.miOptions);
            this.miMenu.MenuItems.Add(this.miButtons);
            this.miMenu.MenuItems.Add(this.miHelp);
            this.miMenu.MenuItems.Add(this.miExit);
            this.miMenu.Text = "Menu";
            this.miMenu.Click += new System.EventHandler(this.miMenu_Click);
            // 
            // miEditMode
            // 
            this.miEditMode.Text = "Edit mode";
            this.miEditMode.Click += new System.EventHandler(this.miEditMode_Click);
            // 
            // miPattern
            // 
            this.miPattern.MenuItems.Add(this.miNewOptions);
            this.miPattern.MenuItems.Add(this.miRemove);
            this.miPattern.MenuItems.Add(this.miSettings);
            this.miPattern.MenuItems.Add(this.miSounds);
            this.miPattern.MenuItems.Add(this.miTrack);
            this.miPattern.Text = "Pattern";
            this.miPattern.Click += new System.EventHandler(this.miPattern_Click);
            // 
            // miNewOptions
            // 
            this.miNewOptions.MenuItems.Add(this.miNewEmpty);
            this.miNewOptions.MenuItems.Add(this.miNewClone);
            this.miNewOptions.Text = "New";
            // 
            // miNewEmpty
            // 
            this.miNewEmpty.Text = "Empty";
            this.miNewEmpty.Click += new System.EventHandler(this.miNewEmpty_Click);
            // 
            // miNewClone
            // 
            this.miNewClone.Text = "Clone";
            this.miNewClone.Click += new System.EventHandler(this.miNewClone_Click);
            // 
            // miRemove
            // 
            this.miRemove.Text = "Remove";
            this.miRemove.Click += new System.EventHandler(this.miRemove_Click);
            // 
            // miSettings
            // 
            this.miSettings.Text = "Settings";
            this.miSettings.Click += new System.EventHandler(this.miSettings_Click);
            // 
            // miSounds
            // 
            this.miSounds.Text = "Sounds";
            this.miSounds.Click += new System.EventHandler(this.miSounds_Click);
            // 
            // miTrack
            // 
            this.miTrack.MenuItems.Add(this.miActivateAll);
            this.miTrack.MenuItems.Add(this.miMuteAll);
            this.miTrack.MenuItems.Add(this.miClearTrack);
            this.miTrack.MenuItems.Add(this.miClearTracks);
            this.miTrack.Text = "Track";
            // 
            // miActivateAll
            // 
            this.miActivateAll.Text = "Un-mute All";
            this.miActivateAll.Click += new System.EventHandler(this.miActivateAll_Click);
            // 
            // miMuteAll
            // 
            this.miMuteAll.Text = "Mute All";
            this.miMuteAll.Click += new System.EventHandler(this.miMuteAll_Click);
            // 
            // miClearTrack
            // 
            this.miClearTrack.Text = "Clear";
            this.miClearTrack.Click += new System.EventHandler(this.miClearTrack_Click);
            // 
            // miClearTracks
            // 
            this.miClearTracks.Text = "Clear All";
            this.miClearTracks.Click += new System.EventHandler(this.miClearTracks_Click);
            // 
            // miOptions
            // 
            this.miOptions.Text = "Options";
            this.miOptions.Click += new System.EventHandler(this.miOptions_Click);
            // 
            // miButtons
            // 
            this.miButtons.Text = "Buttons";
            this.miButtons.Click += new System.EventHandler(this.miButtons_Click);
            // 
            // miHelp
            // 
            this.miHelp.MenuItems.Add(this.miAbout);
            this.miHelp.MenuItems.Add(this.miHelpX);
            this.miHelp.Text = "Help";
            // 
            // miAbout
            // 
            this.miAbout.Text = "About";
            this.miAbout.Click += new System.EventHandler(this.miAbout_Click);
            // 
            // miHelpX
            // 
            this.miHelpX.Text = "Help";
            this.miHelpX.Click += new System.EventHandler(this.miHelpX_Click);
            // 
            // miExit
            // 
            this.miExit.Text = "Exit";
            this.miExit.Click += new System.EventHandler(this.miExit_Click);
            // 
            // plMain
            // 
            this.plMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.plMain.Editable = false;
            this.plMain.Location = new System.Drawing.Point(0, 40);
            this.plMain.Name = "plMain";
            this.plMain.Parent = this;
            this.plMain.PatternLength = 0;
            this.plMain.ShowSoundName = false;
            this.plMain.Size = new System.Drawing.Size(240, 162);
            this.plMain.TabIndex = 1;
            // 
            // mnMain
            // 
            this.mnMain.Parent = this;
            this.mnMain.Visible = true;
            // 
            // trMain
            // 
            this.trMain.Enabled = true;
            this.trMain.Interval = 5000;
            this.trMain.Tick += new System.EventHandler(this.trMain_Tick);
            // 
            // cbPatterns
            // 
            this.cbPatterns.Access = solneVo.Controls.wControlAccess.Normal;
            this.cbPatterns.Dock = System.Windows.Forms.DockStyle.Top;
            this.cbPatterns.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Regular);
            this.cbPatterns.Lines = "";
            this.cbPatterns.Location = new System.Drawing.Point(0, 0);
            this.cbPatterns.Loop = true;
            this.cbPatterns.Name = "cbPatterns";
            this.cbPatterns.Parent = this;
            this.cbPatterns.SelectedIndex = -1;
            this.cbPatterns.Size = new System.Drawing.Size(240, 40);
            this.cbPatterns.TabIndex = 0;
            this.cbPatterns.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.cbPatterns.TouchKeyPress = true;
            this.cbPatterns.SelectedIndexChanged += new solneVo.Controls.EventHandlerSelectedIndexChanged(this.cbPatterns_SelectedIndexChanged);
            // 
            // barControl1
            // 
            this.barControl1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.barControl1.Length = 1;
            this.barControl1.Location = new System.Drawing.Point(0, 202);
            this.barControl1.Name = "barControl1";
            this.barControl1.Parent = this;
            this.barControl1.Position = 0;
            this.barControl1.Size = new System.Drawing.Size(240, 24);
            this.barControl1.TabIndex = 0;
            this.barControl1.Text = "barControl1";
            // 
            // vcBpm
            // 
            this.vcBpm.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.vcBpm.Font = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Regular);
            this.vcBpm.Location = new System.Drawing.Point(0, 226);
            this.vcBpm.Mask = "BPM : ###";
            this.vcBpm.MaxValue = 500;
            this.vcBpm.MinValue = 1;
            this.vcBpm.Name = "vcBpm";
            this.vcBpm.Parent = this;
            this.vcBpm.Size = new System.Drawing.Size(240, 40);
            this.vcBpm.Step = 1;
            this.vcBpm.TabIndex = 2;
            this.vcBpm.Text = "BPM : 10";
            this.vcBpm.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.vcBpm.TouchKeyPress = false;
            this.vcBpm.Value = 10;
            this.vcBpm.TextChanged += new System.EventHandler(this.vcBpm_TextChanged);
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(240, 266);
            this.Controls.Add(this.plMain);
            this.Controls.Add(this.barControl1);
            this.Controls.Add(this.cbPatterns);
            this.Controls.Add(this.vcBpm);
            this.KeyPreview = true;
            this.Menu = this.mainMenu;
            this.Name = "MainForm";
            this.ResumeLayout(false);

		}
		#endregion

		#region Main() + OnPaint()
		/// <summary>
		/// Entry point. Application.Run returns only once this form has closed.
		/// </summary>
		static void Main()
		{
			Application.Run(new MainForm());
		}


        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint (e);
            // Paints the form background white.
            e.Graphics.Clear(Color.White);
		}
        #endregion
        #region OnActivated
        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            // Focus the grid so the hotkey check in OnKeyDown passes after activation.
            this.plMain.Focus();
        }
        #endregion
        #region OnGotFocus
        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus (e);
		}
        #endregion

        #region OnClosing
        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing (e);
            // Stop playback before the form goes away.
            this.PlayStop(false);

		}
        #endregion
        #region OnClosed
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // Goes through PlayMode so that edits made in edit mode are written and the play-mode
            // layout is restored before settings are saved.
            this.PlayMode(false);
            // Store the selection before Save so the same pattern is restored on the next start.
            this.dradelorSettings.LastPatternIndex = this.cbPatterns.SelectedIndex;
            this.dradelorSettings.Save();
		}
        #endregion

        #region OnKeyDown

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // KeyPreview lets the form see keys first. Hotkeys act only while the grid, pattern
            // list or BPM control has focus.
            if (plMain.Focused || cbPatterns.Focused || vcBpm.Focused)
            {
                // Keys are compared with the configurable codes in dradelorSettings. The first
                // matching branch wins, so if two actions share a key, only the earlier one (BPM
                // down before BPM up, and so on) ever fires.
                if (e.KeyCode == dradelorSettings.hkBpmDown)
                {
                    // BPM is changed on the mixer directly. RefreshSettings below then copies it
                    // into vcBpm.
                    mMachine.Mixer.BPM -= 1;
                    e.Handled = true;
                }
                else if (e.KeyCode == dradelorSettings.hkBpmUp)
                {
                    mMachine.Mixer.BPM += 1;
                    e.Handled = true;
                }
                else if  (e.KeyCode == dradelorSettings.hkPlayStop)
                {
                    // Toggles playback: it stops if playing and starts otherwise.
                    PlayStop(!mMachine.IsPlaying);
                    e.Handled = true;
                }
                else if  (e.KeyCode == dradelorSettings.hkPatternNext)
                {
                    // Moving the selection raises cbPatterns_SelectedIndexChanged, which loads the
                    // newly selected pattern.
                    cbPatterns.Next();
                    e.Handled = true;
                }
                else if  (e.KeyCode == dradelorSettings.hkPatternPrev)
                {
                    cbPatterns.Prev();
                    e.Handled = true;
                }
                else
                {
                    // Only unmatched keys reach the base handler. Keys pressed while none of the
                    // three controls has focus reach neither the hotkeys nor the base handler.
                    base.OnKeyDown(e);
                }
                // Runs after every key while one of the three controls has focus, handled or not,
                // so the BPM display follows the mixer.
                this.RefreshSettings();
            }
        }
        #endregion
        #region OnLoad
        protected override void OnLoad(EventArgs e)
        {
            this.mnMain.SetActive(true);
            // Settings are loaded before the machine is created, since the machine is given
            // dradelorSettings.
            dradelorSettings = new DradelorSettings(ApplicationEx.StartupPathWithSeparator + "Dradelor.Settings");
            this.RefreshOptions();

			// The back buffer is cleared to white before base.OnLoad, matching the white
			// background drawn in OnPaint.
			Graphics g = Graphics.FromImage(this.BufferImage);
            g.Clear(Color.White);
			g.Dispose();

			base.OnLoad(e);
            WaveOutPlayer audService = new WaveOutPlayer(44100, 16, 1);
            // The machine must exist before SelectedIndex is set below, because that assignment
            // raises cbPatterns_SelectedIndexChanged, which uses mMachine.
            mMachine = new Rhythm.RythmMachineApp(plMain, audService, Patterns.SelectedPattern,  dradelorSettings);
            // Each mixer tick updates the bar position through mMachine_OnTick.
            mMachine.Mixer.OnTick += new EventHandler(mMachine_OnTick);
            // The form starts in play mode: the grid is read-only while the pattern list and bar
            // stay visible.
            plMain.Editable = false;

            // The list is sorted, so LastPatternIndex refers to the sorted order saved by
            // OnClosed.
            this.cbPatterns.Items.AddRange(Patterns.Names);
            this.cbPatterns.Items.Sort();
            // A saved index past the end of the list falls back to the first pattern.
            if (dradelorSettings.LastPatternIndex > this.cbPatterns.Items.Count - 1)
            {
                // Example: with 5 patterns the last valid index is 4, so a saved 7 selects 0,
                // while a saved 3 is used unchanged.
                this.cbPatterns.SelectedIndex = 0;
            }
            else
            {
                this.cbPatterns.SelectedIndex = dradelorSettings.LastPatternIndex;
            }
        }


        #endregion
        /// <summary>
        /// The bar's Position follows the machine's TickCount while playing, and PlayStop puts it
        /// back to 0 on stop.
        /// </summary>
        void mMachine_OnTick(object sender, EventArgs e)
        {
            if (mMachine.IsPlaying)
            {
                // Invoke moves the bar update onto the form's thread, whichever thread raised
                // OnTick. The IsPlaying check skips ticks that arrive after a stop.
                this.Invoke((EventHandler) delegate
                    {
                        barControl1.Position = mMachine.TickCount;
                    });
            }
        }


        /// <summary>
        /// Copies mixer BPM and volume into vcBpm and the system volume, rewrites the title and bar
        /// length, and repaints the grid. It is called after every hotkey press on the focused
        /// controls and after each pattern switch.
        /// </summary>
        private void RefreshSettings()
        {
            vcBpm.Value = mMachine.Mixer.BPM;
            SystemSound.Volume = mMachine.Mixer.Volume;
            // The title reads e.g. "16/4 - 80%".
            this.Text = mMachine.Settings.TrackLength + "/" + mMachine.Settings.TicksPerBeat + " - " + SystemSound.Volume + "%";

            // Integer division gives whole bars, e.g. 16 / 4 = 4 and 15 / 4 = 3. TicksPerBeat must
            // not be 0.
            barControl1.Length = mMachine.Settings.TrackLength / mMachine.Settings.TicksPerBeat;
            plMain.Refresh();
        }

        /// <summary>
        /// With edit true the given pattern is changed in place. With edit false it is treated as
        /// new and added to Patterns only if the dialog returns OK.
        /// </summary>
        private void ShowSettings(PatternItem settings, bool edit)
        {
            // Playback is stopped before the modal dialog opens.
            PlayStop(false);
            if (SettingsForm.ShowDlg(settings, edit) == DialogResult.OK)
            {
                // Only a new pattern is added to the list. An edited one is already in it.
                if (!edit) Patterns.Add(settings);
                mMachine.Settings = settings;
                mMachine.Write();

				// The list is rebuilt and sorted again because a new or renamed pattern changes
				// both the names and their sorted order.
				this.cbPatterns.Items.Clear();
                this.cbPatterns.Items.AddRange(Patterns.Names);
                this.cbPatterns.Items.Sort();
                // Selecting an item raises cbPatterns_SelectedIndexChanged, which loads that
                // pattern into the machine.
                this.cbPatterns.SelectedIndex = this.cbPatterns.Items.IndexOf(settings.Name);
                mMachine.Refresh();
            }
        }


        /// <summary>
        /// Called from OnLoad and again after the Options dialog is accepted, so a colour change
        /// applies without a restart.
        /// </summary>
        private void RefreshOptions()
        {
            // The popup menus are drawn in the library's menu colour, the Options "Menu" colour.
            solneVo.Drawing.ColorTranslator.MenuColor = dradelorSettings.MenuColor;
        }

        private void ShowSounds(PatternItem settings)
        {
            // GetTracks is given the pattern before the dialog opens on the machine's
            // Settings.Sounds. Write and Refresh run only if the dialog returns OK.
            mMachine.GetTracks(settings);
            if (SoundsForm.ShowDlg(mMachine.Settings.Sounds) == DialogResult.OK)
            {
                mMachine.Write();
                mMachine.Refresh();
            }
        }

        #region Menu
        private void miEditMode_Click(object sender, System.EventArgs e)
		{
			// Passing the current Editable toggles the mode: an editable grid switches to play
			// mode, otherwise to edit mode.
			this.PlayMode(plMain.Editable);
		}

        private void PlayMode(bool playMode)
        {
            // The pattern is written on entering and on leaving edit mode, and also from OnClosed,
            // which passes false.
            mMachine.Write();

            // Example: PlayMode(true) makes the grid read-only, shows the list and bar, and gives
            // vcBpm the DPI-scaled 38. PlayMode(false) makes the grid editable, hides both, and
            // uses 26.
            plMain.Editable = !playMode;
            cbPatterns.Visible = playMode;
            barControl1.Visible = this.cbPatterns.Visible;
            // The BPM control is taller while the pattern list and bar are shown. Both heights are
            // scaled for the screen DPI.
            vcBpm.Height = (this.cbPatterns.Visible) ? solneVo.Drawing.GDI.GetDpiY(38) : solneVo.Drawing.GDI.GetDpiY(26);
            if (plMain.Editable)
            {
                miEditMode.Text = "Play mode";
                plMain.Focus();
            }
            else
            {
                miEditMode.Text = "Edit mode";
				this.Focus();
			}
		}


        private void miExit_Click(object sender, System.EventArgs e)
		{
            // Closing runs OnClosing and OnClosed, which stop playback, write the pattern and save
            // the settings.
            this.Close();
		}

        private void miAbout_Click(object sender, System.EventArgs e)
		{
			// Shows the about dialog with a fixed title, notice text and credits line.
			wAboutDialog.ShowDlg(this, "DRADELOR 2010", "This is free version. For more information, please visit the sponsors area at www.sponsors.example/studio \r\n Example Studio (c) 2005 - 2010", "   ... Thanks all for help : J.Doe, Jane Roe, R.Miller and others... ");
		}

		private void miHelpX_Click(object sender, System.EventArgs e)
		{
            // Mono's shell execute does not hand a document to the desktop's opener, so xdg-open
            // (xdg-utils) is started with the page's full path, quoted.
            System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo("xdg-open", "\"" + System.IO.Path.Combine(ApplicationEx.StartupPath, "Help.htm") + "\"");
			startInfo.UseShellExecute = true;
			// Help.htm must sit in the startup folder. The started process is not waited on.
			System.Diagnostics.Process.Start(startInfo);
		}
		  #endregion

        private void PlayStop(bool toPlay)
		{
            // Control.Invoke runs the body on the form's thread and waits for it, so PlayStop can
            // be called from handlers and from OnClosing alike. False stops playback and rewinds
            // the bar to 0. True starts playback.
            this.Invoke((EventHandler)delegate
            {
                if (!toPlay)
                {
                    mMachine.Stop();
                    miPlay.Text = "Play";
					barControl1.Position = 0;
				}
                else
                {
                    mMachine.Start();
                    miPlay.Text = "Stop";
				}
				mnMain.RefreshLeft();
			});
		}

        private void vcBpm_TextChanged(object sender, EventArgs e)
        {
            // A zero value throws instead of reaching the mixer. MinValue is 1, set in
            // InitializeComponent.
            if (vcBpm.Value == 0) throw new Exception("BPM = 0");
            mMachine.Mixer.BPM = vcBpm.Value;
        }

        private void cbPatterns_SelectedIndexChanged(object sender, solneVo.Controls.EventArgsSelectedIndexChanged e)
        {
            // Remember whether it was playing, stop while the machine swaps patterns, and restart
            // afterwards only if it had been playing.
            bool playing = mMachine.IsPlaying;
            PlayStop(false);
            // The index is -1 on the first selection made from OnLoad, when no pattern is loaded
            // yet, so there is nothing to write back.
            if (e.PreviouvsIndex != -1) mMachine.Write();
            // The pattern is found by its displayed name, because the sorted list's indices need
            // not match the order of Patterns.Items.
            PatternItem newSett = Patterns.GetByName(cbPatterns.Text);
            // Patterns.SelectedIndex is kept in step with the list, since OnLoad passes
            // Patterns.SelectedPattern to the machine.
            Patterns.SelectedIndex = Patterns.Items.IndexOf(newSett);
            mMachine.Settings = newSett;
            mMachine.Refresh();
            RefreshSettings();
            if (playing) PlayStop(true);
        }

        private void miSettings_Click(object sender, EventArgs e)
        {
            // Passing edit true changes the current pattern in place, so ShowSettings does not add
            // it to Patterns a second time.
            ShowSettings(mMachine.Settings, true);
        }

        private void miOptions_Click(object sender, EventArgs e)
        {
            // Settings are saved, and the machine and menu colour refreshed, only when the dialog
            // returns OK.
            if (OptionsForm.ShowDlg(this.dradelorSettings) == DialogResult.OK)
            {
                this.dradelorSettings.Save();
                mMachine.Refresh();
                RefreshOptions();
            }

        }

        private void miButtons_Click(object sender, EventArgs e)
        {
            // New bindings take effect at once, because OnKeyDown reads the keys from
            // dradelorSettings on every press.
            if (ButtonsForm.ShowDlg(this.dradelorSettings) == DialogResult.OK)
            {
                this.dradelorSettings.Save();
            }
        }

        private void miNewEmpty_Click(object sender, EventArgs e)
        {
            // New Empty, New Clone and Remove do nothing but show the extended-version notice.
            wAboutDialog.ShowExtendedVersion(this);
        }

        private void miNewClone_Click(object sender, EventArgs e)
        {
            wAboutDialog.ShowExtendedVersion(this);
        }

        private void miRemove_Click(object sender, EventArgs e)
        {
            wAboutDialog.ShowExtendedVersion(this);
        }

        private void miSounds_Click(object sender, EventArgs e)
        {
            ShowSounds(mMachine.Settings);
        }

        private void miMenu_Click(object sender, EventArgs e)
        {
            // Remove is enabled only while more than one pattern exists, so the last pattern
            // cannot be removed.
            miRemove.Enabled = (Patterns.Items.Count > 1);
        }

        private void miPattern_Click(object sender, EventArgs e)
        {
            // Clearing tracks is offered only in edit mode.
            miClearTrack.Enabled = plMain.Editable;
            miClearTracks.Enabled = plMain.Editable;
        }

        private void miClearTrack_Click(object sender, EventArgs e)
        {
            // The default button is No, so an accidental confirm keeps the track.
            if (MessageBox.Show("Really ?", "Confirm", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
            {
                plMain.ClearCurrentTrack();
                plMain.Refresh();
            }
        }

        private void miClearTracks_Click(object sender, EventArgs e)
        {
            // Uses the same No-by-default confirmation as Clear, but applies it to every track.
            if (MessageBox.Show("Really ?", "Confirm", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
            {
                plMain.ClearAllTracks();
                plMain.Refresh();
            }
        }

        private void miMuteAll_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show("Really ?", "Confirm", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
            {
                // Mutes all tracks after confirmation. miActivateAll_Click passes false to unmute
                // them.
                plMain.SetMute(true);
                plMain.Refresh();
            }
        }

        private void miActivateAll_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show("Really ?", "Confirm", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
            {
                plMain.SetMute(false);
                plMain.Refresh();
            }
        }

        /// <summary>
        /// Fires every 5000 ms and resets both idle timers to keep the device awake while the
        /// program runs.
        /// </summary>
        private void trMain_Tick(object sender, EventArgs e)
        {
            PowerManagement.SHIdleTimerReset();
            PowerManagement.ResetSystemIdleTimer();
		}

        private void miPlay_Click(object sender, EventArgs e)
        {
            // The menu caption switches between Play and Stop inside PlayStop.
            PlayStop(!this.mMachine.IsPlaying);
        }
    }
}
