/*
 * Holds the next target time and the frame interval in performance-counter ticks; interlocked
 * access lets the render and flip threads read and update these 64-bit values without torn reads.
 */
using System.Threading;

namespace Ixrodor.Overlay.Synchronization
{
	public abstract class Synchronizer
	{
		private long nextCompositionTime;
		private long currentFrameInterval;

		public long NextCompositionTime
		{
			get { return Interlocked.Read(ref nextCompositionTime); }
			set { Interlocked.Exchange(ref nextCompositionTime, value); }
		}
		public long CurrentFrameInterval
		{
			get { return Interlocked.Read(ref currentFrameInterval); }
			set { Interlocked.Exchange(ref currentFrameInterval, value); }
		}

		public abstract void CancelWait();
		public abstract void SkipNextFrame();
		public abstract void SkipFrames(long earliestTime);
		public abstract bool Sync();
	}
}
