/*
 * Times code between Start and Finish in performance-counter ticks. Once per window it sets
 * CurrentPerformance to the mean of the window's average and minimum samples, raises
 * PerformanceUpdated and starts a new window.
 */
using System;
using Ixrodor.Win32;

namespace Ixrodor.Overlay
{
	class PerformanceWatch
	{
		private readonly long duration;
		private long current;

		private int count;
		private long sum;
		private long min;
		private long t0, ts, tp;

		public delegate void PerformanceWatchHandler(PerformanceWatch watch);
		public event PerformanceWatchHandler PerformanceUpdated;

		public PerformanceWatch(TimeSpan duration, long initialDuration)
		{
			this.duration = (long)(Kernel32.PerformanceFrequency * duration.TotalSeconds);
			this.current = initialDuration;
		}

		public long CurrentPerformance { get { return current; } }
		/// <summary>
		/// At a frequency of 10000000, a current of 166667 ticks gives about 60.
		/// </summary>
		public double CurrentFrameRate { get { return 1.0 / ((double)current / Kernel32.PerformanceFrequency); } }

		public void Start()
		{
			Kernel32.QueryPerformanceCounter(out ts);
			if (ts - t0 >= duration)
			{
				if (count > 0)
				{
					long average = sum / count;
					// Samples of 10, 20 and 30 give average 20, min 10 and current 15.
					this.current = (average + min) / 2;
				}

				if (PerformanceUpdated != null)
					PerformanceUpdated(this);

				this.count = 0;
				this.sum = 0;
				this.min = long.MaxValue;
				Kernel32.QueryPerformanceCounter(out t0);
				ts = t0;
			}
		}
		public void Finish()
		{
			long t1; Kernel32.QueryPerformanceCounter(out t1);
			long delta = t1 - ts;
			++count;
			sum += delta;
			if (min > delta)
				min = delta;
		}
		public void Pause()
		{
			Kernel32.QueryPerformanceCounter(out tp);
		}
		public void Resume()
		{
			long tr; Kernel32.QueryPerformanceCounter(out tr);
			// Shifts the start forward by the paused span, so that span is left out of the sample.
			ts += tr - tp;
		}
	}
}
