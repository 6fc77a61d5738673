/*
 * Presents a canvas after waiting on the synchronizer first, so the window DC is held only for the
 * push itself.
 */
using System;
using System.Drawing;
using Ixrodor.Gfx;
using Ixrodor.Win32;
using Ixrodor.Win32.Dwm;

namespace Ixrodor.Overlay.Synchronization
{
	public class DwmSched : Scheduler
	{
		private readonly OverlayContext context;
		private readonly Device device;

		public DwmSched(OverlayContext context, Device device)
		{
			this.context = context;
			this.device = device;
		}

		public override bool Flip(Synchronizer sync, IntPtr handle, Rectangle bounds, Canvas canvas, long tgttime)
		{
			device.Flush();

			bool synced = sync.Sync();

			// A zero handle returns false after the wait, without touching the DC.
			if (!context.UpdateOverlayPrep(handle, canvas))
				return false;
			try
			{
				context.UpdateOverlayExec(bounds);
				return synced;
			}
			finally
			{
				context.UpdateOverlayPost();
			}
		}
	}
}
