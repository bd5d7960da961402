using System;
using System.Runtime.CompilerServices;
using System.Threading;

namespace DRADELOR
{
	/// <summary>
	/// Ticks come from a polling thread that checks elapsed time every 10 ms.
	/// </summary>
	public class wTimer : IDisposable
	{
		private EventHandler tickTimer;

		private readonly AutoResetEvent autoEvent = new AutoResetEvent(initialState: false);

		private readonly AutoResetEvent onTickEvent = new AutoResetEvent(initialState: false);

		private int interval;

		private Thread thTick;

		private Thread thTick2;

		private bool enabled;

		private int tickCount;

		private bool terminate;

		public long firstSecondTicks;

		public int secondsCounted;

		public wTimer()
		{
			Interval = 1000;
		}

		~wTimer()
		{
			Dispose();
		}

		public void Dispose()
		{
			Enabled = false;
		}

		public event EventHandler TickTimer
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				tickTimer = (EventHandler)System.Delegate.Combine(tickTimer, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				tickTimer = (EventHandler)System.Delegate.Remove(tickTimer, value);
			}
		}

		public int Interval
		{
			get
			{
				return interval;
			}
			set
			{
				if (interval != value)
				{
					// The same lock as Enabled, taken before Enabled is read, so no other change
					// of Interval or Enabled comes between the check and the restart.
					lock (this)
					{
						if (Enabled)
						{
							Enabled = false;
							interval = value;
							Enabled = true;
						}
						else
						{
							interval = value;
						}
					}
				}
			}
		}

		protected virtual void OnTickTimer()
		{
			EventHandler handler = tickTimer;
			if (handler != null)
			{
				handler(this, new EventArgs());
			}
		}

		public bool Enabled
		{
			get
			{
				return enabled;
			}
			set
			{
				if (enabled != value)
				{
					lock (this)
					{
						ReleaseTimerTick();
						enabled = value;
						if (enabled)
						{
							thTick = new Thread(thStart);
							thTick.Start();
						}
					}
				}
			}
		}

		private void ReleaseTimerTick()
		{
			if (thTick != null && !terminate)
			{
				terminate = true;
				// Blocks until the loop sees terminate, resets it and sets autoEvent.
				autoEvent.WaitOne();
			}
		}

		public int TickCount => tickCount;

		public void thStart()
		{
			int second = DateTime.Now.Second;
			long startTicks = Environment.TickCount;
			int firedTicks = 0;
			secondsCounted = 0;
			long drift = 0L;
			while (!terminate)
			{
				if (second != DateTime.Now.Second)
				{
					second = DateTime.Now.Second;
					if (secondsCounted > 0)
					{
						// Drift correction: drift is how far the tick counter has run ahead of
						// whole wall-clock seconds since the first observed second change.
						// Example: firstSecondTicks 300, secondsCounted 2, elapsed 2310 gives drift
						// 10, so tickCount is reduced by 10 ms.
						drift = Environment.TickCount - startTicks - firstSecondTicks - 1000 * secondsCounted;
					}
					else
					{
						firstSecondTicks = Environment.TickCount - startTicks;
					}
					secondsCounted++;
				}
				tickCount = Convert.ToInt32(Environment.TickCount - drift - startTicks);
				// Fires at most once per 10 ms pass. Example: tickCount 2500, interval 1000 gives
				// 2 > firedTicks 1, so one tick. Interval must be nonzero while enabled.
				if (tickCount / interval > firedTicks)
				{
					firedTicks = tickCount / interval;
					// Each tick runs on a new thread, so handlers are off the UI thread and may
					// overlap.
					thTick2 = new Thread(thOnTick);
					thTick2.Start();
				}
				Thread.Sleep(10);
			}
			terminate = false;
			thTick = null;
			autoEvent.Set();
		}

		public void thOnTick()
		{
			OnTickTimer();
		}
	}
}
