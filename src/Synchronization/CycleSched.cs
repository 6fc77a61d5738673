/*
 * Presents a canvas at a fixed cadence: takes the window DC, flushes drawing, waits on the
 * synchronizer, then pushes the canvas and times the push.
 */
using System;
using System.Drawing;
using Ixrodor.Gfx;
using Ixrodor.Win32;
using Ixrodor.Win32.Dwm;

namespace Ixrodor.Overlay.Synchronization
{
	public class CycleSched : Scheduler
	{
		private readonly OverlayContext context;
		private readonly Device device;
		private readonly PerformanceWatch ulwperf = new PerformanceWatch(TimeSpan.FromSeconds(2), 1);

		public CycleSched(OverlayContext context, Device device)
		{
			this.context = context;
			this.device = device;
		}
		
		public override bool Flip(Synchronizer sync, IntPtr handle, Rectangle bounds, Canvas canvas, long tgttime)
		{
			if (!context.UpdateOverlayPrep(handle, canvas))
				return false;
			try
			{
				device.Flush();

				bool synced = sync.Sync();

				ulwperf.Start();
				context.UpdateOverlayExec(bounds);
				ulwperf.Finish();

				// Only the synchronizer decides the result.
				return synced;
			}
			finally
			{
				// Releases the DC even if the wait or the push throws.
				context.UpdateOverlayPost();
			}
		}
	}
}
