/*
 * Paces frames on a fixed grid of performance-counter ticks, sleeping most of the way to each
 * target and busy-spinning through the last spin slice; CancelWait cuts the sleep short.
 */
using System;
using System.Threading;
using Ixrodor.Win32;

namespace Ixrodor.Overlay.Synchronization
{
	class CycleSync : Synchronizer
	{
		private readonly long qpcInterval;
		private readonly long qpcSpinSlice;
		private readonly EventWaitHandle signal = new AutoResetEvent(false);

		public CycleSync(int framerate, int spinslice)
		{
			// At 10000000 ticks per second, 60 fps gives 166666 ticks per frame and a 10 ms slice
			// gives 100000 ticks.
			this.qpcInterval  = Kernel32.PerformanceFrequency / framerate;
			this.qpcSpinSlice = spinslice * Kernel32.PerformanceFrequency / 1000;
			this.NextCompositionTime = Kernel32.QueryPerformanceCounter();
			this.CurrentFrameInterval = qpcInterval;
		}

		public override void CancelWait()
		{
			signal.Set();
		}

		public override void SkipNextFrame()
		{
			NextCompositionTime += qpcInterval;
		}
		public override void SkipFrames(long earliestTime)
		{
			var frames = (earliestTime - NextCompositionTime) / qpcInterval;
			// Lands on the first grid slot after earliestTime: next 1000, interval 100 and
			// earliest 1250 give 1300.
			NextCompositionTime += (frames + 1) * qpcInterval;
		}

		public override bool Sync()
		{
			// jump towards NextCompositionTime.
			WaitAt(NextCompositionTime, Kernel32.PerformanceFrequency);

			// calculate nearest frame_count including NextCompositionTime.
			long qpcNow    = Kernel32.QueryPerformanceCounter();
			// Moves the target past now on the grid: next 1000, interval 100 and now 1250 give
			// 1300.
			long frames    = (qpcNow - NextCompositionTime) / qpcInterval;
			
			NextCompositionTime = NextCompositionTime + (frames + 1) * qpcInterval;
			return true;
		}

		private void WaitAt(long t2, long freq)
		{
			long t1 = Kernel32.QueryPerformanceCounter();
			int t = (int)(t2 - t1);
			if (t <= 0)
				return;

			long tspin = qpcSpinSlice;
			// With 16 ms left and a 10 ms slice, it sleeps about 6 ms and then spins for the rest.
			if (t > tspin)
				Wait((int)((t - tspin) * 1000 / freq));

			if (tspin > 0)
			{
				Kernel32.QueryPerformanceCounter(out t1);
				t = (int)((t2 - t1) * 1000 / freq);
				if (t > 0)
					SpinWait.SpinUntil(AlwaysFalse, t);
			}
		}

		private void Wait(int uDelay)
		{
			signal.WaitOne(uDelay);
		}

		private static readonly Func<bool> AlwaysFalse = () => false;
	}
}
