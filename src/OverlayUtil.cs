/*
 * Rounds sizes up to a multiple of align, e.g. 1000 with 64 gives 1024; exact multiples stay.
 */
using System.Drawing;

namespace Ixrodor.Overlay
{
	public static class OverlayUtil
	{
		public static int Ceiling(int value, int align)
		{
			return (value + align - 1) / align * align;
		}

		public static Size Ceiling(Size sz, int align)
		{
			return new Size(Ceiling(sz.Width, align), Ceiling(sz.Height, align));
		}
	}
}
