/*
 * Drives a Mixer from a PatternItem and keeps the two in step. Assigning Settings calls Read,
 * which rebuilds one mixer track per sound; Refresh then pushes tempo, volume, ticks per beat and
 * beats into the mixer and the BeatControl. GetTracks copies them back, and Write saves after that
 * copy. Each mixer tick pulses vibration and the LED for VibrateLength milliseconds and advances
 * TickCount.
 */
using System;
using System.Threading;
using System.Windows.Forms;

using DRADELOR.Controls;

using solneVo;
using solneVo.Audio;
using solneVo.Mobile;

namespace DRADELOR.Rhythm
{
	public class RythmMachineApp : IDisposable
	{
		public Mixer Mixer;
		private readonly BeatControl parentControl;

		private PatternItem settings;

		private int _tickCount;
		public int TickCount
		{
			get { return _tickCount; }
			set { _tickCount = value; }
		}

		/// <summary>
		/// The finally block turns vibration and the LED off even if the sleep is interrupted.
		/// TickCount wraps at TrackLength / TicksPerBeat in integer division: with 16 and 4 it runs
		/// 0, 1, 2, 3, then back to 0.
		/// </summary>
		private void Mixer_OnTick(object sender, EventArgs e)
		{
			if (DradelorSettings.Vibrate)
				solneVo.Mobile.Vibrate.Play();

			if (DradelorSettings.Led)
				solneVo.Mobile.Led.TurnOn(0);

			try
			{
				Thread.Sleep(DradelorSettings.VibrateLength);
			}
			finally
			{
				if (DradelorSettings.Vibrate)
					solneVo.Mobile.Vibrate.Stop();

				if (DradelorSettings.Led)
					solneVo.Mobile.Led.TurnOff(0);

				TickCount++;

				if (TickCount >= settings.TrackLength / settings.TicksPerBeat)
					TickCount = 0;
			}
		}

		private DradelorSettings dradelorSettings;
		private int vibrateDelay;

		public RythmMachineApp(BeatControl control, IAudioPlayer player, PatternItem pattern, DradelorSettings dradelorSettings)
		{
			VibrateDelay = 0;
			parentControl = control;
			Mixer = new Mixer(player);
			Mixer.OnTick += Mixer_OnTick;
			// DradelorSettings must be assigned before Settings, because assigning Settings runs
			// Read and Refresh, and BuildUI reads the colors from DradelorSettings.
			DradelorSettings = dradelorSettings;
			Settings = pattern;
		}

		~RythmMachineApp()
		{
			// Dispose suppresses finalization, so after an explicit Dispose this finalizer does
			// not run again.
			Dispose();
		}

		public void Dispose()
		{
			if (Mixer != null)
			{
				// Runs before the mixer is disposed, because GetTracks reads from it. A second call
				// finds no mixer and writes nothing.
				Write();
				Mixer.Dispose();
				Mixer = null;
			}

			GC.SuppressFinalize(this);
		}

		private void BuildUI(BeatControl bc)
		{
			bc.Tracks = Mixer.Tracks;

			bc.PatternLength = settings.TicksPerBeat;
			bc.ForeColor = DradelorSettings.Foreground;
			bc.BackColor = DradelorSettings.Background;
			bc.ShowSoundName = DradelorSettings.ShowSoundName;
		}

		public PatternItem Settings
		{
			get
			{
				// Reading Settings first copies the mixer's state back into the pattern, so the
				// returned object reflects edits made through the mixer.
				GetTracks(settings);

				return settings;
			}
			set
			{
				settings = value;

				Read();
			}
		}

		public DradelorSettings DradelorSettings
		{
			get { return dradelorSettings; }
			set { dradelorSettings = value; }
		}

		public int VibrateDelay
		{
			get { return vibrateDelay; }
			set { vibrateDelay = value; }
		}

		public int CurrentTick
		{
			// Wraps the mixer's running tick into the pattern: a CurrentTick of 37 with
			// TrackLength 16 gives 5.
			get { return Mixer.CurrentTick % settings.TrackLength; }
		}

		public bool IsPlaying
		{
			get { return Mixer.IsPlaying; }
		}

		public void Start()
		{
			TickCount = 0;

			Mixer.Play();
		}

		public void Stop()
		{
			Mixer.Stop();
		}

		public void SetTracks(PatternItem pi)
		{
			// Tempo, volume and ticks per beat come from the current settings, not from pi. The
			// loop expects Mixer.Tracks to hold at least pi.Sounds.Count tracks, as Read arranges.
			lock (this)
			{
				Mixer.BPM = settings.BPM;
				Mixer.Volume = settings.Volume;
				Mixer.TicksPerBeat = settings.TicksPerBeat;

				for (int i = 0; i < pi.Sounds.Count; i++)
				{
					Track track = Mixer.Tracks[i];
					track.Pattern = pi.Beats[i];
					track.Mute = pi.Sounds[i].Mute;
					track.Name = pi.Sounds[i].Name;
					track.FileName = pi.Sounds[i].FileName;
				}
			}
		}

		public void GetTracks(PatternItem pi)
		{
			// The mixer-wide values go into settings, while the per-track beats and mute flags go
			// into pi.
			settings.BPM = Mixer.BPM;
			settings.Volume = Mixer.Volume;
			settings.TicksPerBeat = Mixer.TicksPerBeat;

			for (int i = 0; i < pi.Sounds.Count; i++)
			{
				Track track = Mixer.Tracks[i];
				pi.Beats[i] = track.Pattern;
				pi.Sounds[i].Mute = track.Mute;
			}
		}

		public void Refresh()
		{
			SetTracks(settings);
			BuildUI(parentControl);

			parentControl.Refresh();
		}

		public void Read()
		{
			// Clearing first keeps track indexes aligned with sound indexes, which SetTracks and
			// GetTracks rely on.
			Mixer.Clear();

			for (int i = 0; i < settings.Sounds.Count; i++)
			{
				Mixer.Add(new Track(
					settings.Sounds[i].Name,
					settings.Sounds[i].FileName,
					settings.Sounds[i].Mute));
			}

			Refresh();
		}

		public void Write()
		{
			GetTracks(settings);
			// The Settings getter runs GetTracks again before Save.
			Settings.Save();
		}
	}
}
