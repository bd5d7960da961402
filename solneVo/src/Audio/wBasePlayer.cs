using System;
using System.Threading;

namespace solneVo.Audio
{
	/// <summary>
	/// Base audio player with volume fading.
	/// </summary>
	public abstract class wBasePlayer : IwPlayer, IDisposable
	{
		public abstract uint Volume{get;set; }

		public abstract bool Loop { get; set; }

		public abstract string FileName { get; set; } 

		public abstract void Play();

		public abstract void Close();

		protected wBasePlayer()
		{
			InitializeComponent();
		}

		public virtual void Dispose()
		{
			Stop();
			// Stop runs first so a running fade is ended and any waiter released before the event
			// is closed.
			autoEvent.Close();
		}

		#region Initialization
		private void InitializeComponent()
		{
			autoEvent = new System.Threading.AutoResetEvent(false);
		}

		public virtual void Stop()
		{
			ReleaseVolumeTimer();
		}
		#endregion

		#region Volume control
		//private member
		private System.Threading.AutoResetEvent autoEvent;
		private System.Threading.Timer trVolumeEffect;

		private int volStep;
		private uint volEnd;

		private void trVolumeEffectTick(object stateInfo)
		{
			// Each tick moves the volume by volStep, no further than the target, and ends the fade once
			// it is reached or passed; an exception from Volume also ends it and releases waiters.
			int next = (int)volEnd;
			try
			{
				next	= (int)Volume;
				next	+= volStep;
				Volume	= (uint)(volStep > 0 ? Math.Min(next, (int)volEnd) : Math.Max(next, (int)volEnd));
				if ((next >= volEnd && volStep > 0) || (next <= volEnd && volStep < 0 ))
				{
					ReleaseVolumeTimer();
					AutoResetEvent a	= (AutoResetEvent)stateInfo;
					a.Set();
				}
			}
			catch
			{
				ReleaseVolumeTimer();
				AutoResetEvent a	= (AutoResetEvent)stateInfo;
				// Dispose may have closed the event while this tick ran; nothing waits on it then.
				try { a.Set(); }
				catch {}
			}
		}

		private void ReleaseVolumeTimer()
		{
			try
			{
				if (trVolumeEffect != null)
				{
					trVolumeEffect.Dispose();
					trVolumeEffect = null;
					// Releases a caller waiting synchronously when a fade is cancelled.
					autoEvent.Set();
				}
			}
			catch {}
		}

		public void VolumeChange(uint volFrom, uint volTo, int msDuration, bool sync)
		{
			try
			{
				ReleaseVolumeTimer();

				if (volTo != volFrom)
				{
					autoEvent.Reset();
					// Volume changes by 2 units per tick.
					volStep			= (volTo > volFrom) ? 2 : -2;
					volEnd			= volTo;
					// Tick interval is the duration per step of 2 units, e.g. 2000 ms over 0 to 100
					// gives 40 ms. The uint difference wraps when falling, but the int cast and
					// Abs recover it: 10 - 50 gives -40, then 40.
					int msInterval = 2 * msDuration / Math.Abs((int)(volTo - volFrom));
					// A duration shorter than half the volume difference gives an interval of 0, so
					// the target is set at once without a timer.
					if (msInterval > 0)
					{
						Volume			= volFrom;
						ReleaseVolumeTimer();
						trVolumeEffect	= new System.Threading.Timer(new TimerCallback(trVolumeEffectTick), autoEvent, msInterval, msInterval);
					}
					else
						Volume = volTo;

					// Without a timer the target is already set and nothing would release the wait.
					if (sync && msInterval > 0)
					{
						// Blocks until a tick reaches the target or the timer is released.
						autoEvent.WaitOne();
						ReleaseVolumeTimer();
					}
				}
			}
			catch(Exception e)
			{
				// Set on failure so no waiter stays blocked.
				autoEvent.Set();
				throw new Exception("wBasePlayer.VolumeChange : " + e.Message);
			}
		}

        #endregion

	}	
}
