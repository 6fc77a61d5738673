/*
 * Work run later on the overlay's render thread, given its device.
 */
using Ixrodor.Gfx;

namespace Ixrodor.Overlay
{
	public delegate void CallbackHandler(OverlayAnimator controller, Device device);
}
