using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;

using solneVo.Audio;

namespace DRADELOR.Rhythm
{
	/// <summary>
	/// Mixes the tracks into the buffers of the audio player it owns. Each tick lasts
	/// SamplingRate * 60 / (BPM * TicksPerBeat) samples; at the start of a tick every unmuted track
	/// that has a hit there starts a PatchReader, and the readers are summed, scaled by Volume and
	/// clipped to 16 bits.
	/// </summary>
	public class Mixer : IDisposable
	{
		private IAudioPlayer player;
		private readonly List<Track> tracks = new List<Track>();

		private int bpm = 120;
		private uint volume = 100;
		private int ticksPerBeat = 4;

		private volatile bool playing;
		private volatile int currentTick;

		// Audio thread state: the readers still sounding, the next tick to start, the samples left
		// before it starts and the samples produced since Play.
		private readonly List<PatchReader> readers = new List<PatchReader>();
		private int nextTick;
		private int samplesToNextTick;
		private long samplesProduced;
		private int[] mixBuffer = new int[0];
		private short[] outBuffer = new short[0];

		// Where each tick starts in the sample stream, queued by the audio thread until the device
		// has played up to it. The device starts playing with the first buffer filled and plays at
		// its sampling rate, so the stopwatch from that moment gives the sample being heard.
		private readonly Queue<KeyValuePair<long, int>> tickStarts = new Queue<KeyValuePair<long, int>>();
		private long startTimestamp;
		private Thread clockThread;

		/// <summary>
		/// Raised once a beat, on a worker thread, when the device starts playing the next beat
		/// (the first beat of a Play raises nothing: it starts with Play).
		/// </summary>
		public event EventHandler OnTick;

		public Mixer(IAudioPlayer player)
		{
			this.player = player;
		}

		public void Dispose()
		{
			Stop();
			Clear();

			if (player != null)
			{
				player.Dispose();
				player = null;
			}
		}

		/// <summary>
		/// The tracks being mixed. Lock this list when changing it while playing.
		/// </summary>
		public List<Track> Tracks
		{
			get { return tracks; }
		}

		public void Add(Track track)
		{
			lock (tracks)
			{
				tracks.Add(track);
			}
		}

		/// <summary>
		/// Removes every track and releases its patch.
		/// </summary>
		public void Clear()
		{
			lock (tracks)
			{
				foreach (Track track in tracks)
					track.Dispose();
				tracks.Clear();
			}
		}

		/// <summary>
		/// Beats per minute. A change while playing applies from the next tick on.
		/// </summary>
		public int BPM
		{
			get { return bpm; }
			set { bpm = value; }
		}

		/// <summary>
		/// Output level in percent of the mixed samples.
		/// </summary>
		public uint Volume
		{
			get { return volume; }
			set { volume = value; }
		}

		public int TicksPerBeat
		{
			get { return ticksPerBeat; }
			set { ticksPerBeat = value; }
		}

		/// <summary>
		/// The tick being heard, counted from 0 at Play without wrapping.
		/// </summary>
		public int CurrentTick
		{
			get { return currentTick; }
		}

		public bool IsPlaying
		{
			get { return playing; }
		}

		/// <summary>
		/// Starts the tracks from tick 0.
		/// </summary>
		public void Play()
		{
			if (playing)
				return;

			readers.Clear();
			nextTick = 0;
			samplesToNextTick = 0;
			samplesProduced = 0;
			currentTick = 0;
			lock (tickStarts)
			{
				tickStarts.Clear();
				startTimestamp = 0;
			}

			playing = true;
			clockThread = new Thread(ClockProc);
			clockThread.IsBackground = true;
			clockThread.Start();

			player.Play(new PullAudioCallback(FillBuffer));
		}

		public void Stop()
		{
			if (!playing)
				return;

			playing = false;
			// The player waits for its fill thread, which may be inside FillBuffer: no lock is held
			// here.
			player.Stop();
			clockThread.Join();
			clockThread = null;
			readers.Clear();
		}

		/// <summary>
		/// Fills one buffer of the player with the next samples of the tracks.
		/// </summary>
		private void FillBuffer(WaveOutBuffer woBuffer, bool loop)
		{
			int channels = player.Channels;
			int frames = woBuffer.Size / (2 * channels);

			if (mixBuffer.Length < frames)
			{
				mixBuffer = new int[frames];
				outBuffer = new short[frames * channels];
			}
			Array.Clear(mixBuffer, 0, frames);

			lock (tracks)
			{
				int pos = 0;
				while (pos < frames)
				{
					if (samplesToNextTick == 0)
						StartTick(pos);

					int count = Math.Min(samplesToNextTick, frames - pos);
					for (int i = readers.Count - 1; i >= 0; i--)
					{
						if (!readers[i].Mix(mixBuffer, pos, count))
							readers.RemoveAt(i);
					}
					pos += count;
					samplesToNextTick -= count;
				}
			}

			int level = (int)volume;
			for (int i = 0; i < frames; i++)
			{
				int sample = mixBuffer[i] * level / 100;
				if (sample > short.MaxValue)
					sample = short.MaxValue;
				else if (sample < short.MinValue)
					sample = short.MinValue;

				for (int c = 0; c < channels; c++)
					outBuffer[i * channels + c] = (short)sample;
			}
			Marshal.Copy(outBuffer, 0, woBuffer.Data, frames * channels);

			lock (tickStarts)
			{
				// The device starts playing with the first buffer written.
				if (startTimestamp == 0)
					startTimestamp = Stopwatch.GetTimestamp();
			}
			samplesProduced += frames;
		}

		/// <summary>
		/// Starts tick nextTick at sample pos of the buffer being filled: a reader for each
		/// unmuted track with a hit there.
		/// </summary>
		private void StartTick(int pos)
		{
			foreach (Track track in tracks)
			{
				// GetBeat needs a pattern; a track just added has none until it is assigned.
				if (track.Mute || string.IsNullOrEmpty(track.Pattern))
					continue;

				PatchReader reader = track.GetBeat(nextTick);
				if (reader != null)
					readers.Add(reader);
			}

			lock (tickStarts)
			{
				tickStarts.Enqueue(new KeyValuePair<long, int>(samplesProduced + pos, nextTick));
			}

			nextTick++;
			samplesToNextTick = player.SamplingRate * 60 / (bpm * ticksPerBeat);
		}

		/// <summary>
		/// Follows the device: each tick becomes CurrentTick when its first sample is heard, and a
		/// tick that starts a beat (after the first) raises OnTick.
		/// </summary>
		private void ClockProc()
		{
			while (playing)
			{
				lock (tickStarts)
				{
					if (startTimestamp != 0)
					{
						double seconds = (double)(Stopwatch.GetTimestamp() - startTimestamp) / Stopwatch.Frequency;
						long played = (long)(seconds * player.SamplingRate);

						while (tickStarts.Count > 0 && tickStarts.Peek().Key <= played)
						{
							int tick = tickStarts.Dequeue().Value;
							currentTick = tick;
							if (tick > 0 && tick % ticksPerBeat == 0)
								ThreadPool.QueueUserWorkItem(RaiseOnTick);
						}
					}
				}
				Thread.Sleep(5);
			}
		}

		private void RaiseOnTick(object state)
		{
			EventHandler handler = OnTick;
			if (handler != null)
				handler(this, EventArgs.Empty);
		}
	}
}
