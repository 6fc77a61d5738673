/*
 * Presents a canvas; false tells OverlayAnimator's flip thread to rebuild its synchronizer.
 */
using System.Drawing;
using Ixrodor.Gfx;

namespace Ixrodor.Overlay.Synchronization
{
	public abstract class Scheduler
	{
		public abstract bool Flip(Synchronizer sync, System.IntPtr handle, Rectangle bounds, Canvas canvas, long tgttime);
	}
}
