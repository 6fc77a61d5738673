// Stand-in for the renderer's device, on System.Drawing: it creates canvases, and since GDI+
// draws at once it has nothing to flush.
using System;

namespace Ixrodor.Gfx
{
	/// <summary>
	/// Creates canvases to draw on.
	/// </summary>
	public class Device : IDisposable
	{
		/// <summary>
		/// Returns a canvas of the given size. Every canvas here has an alpha channel, so the flag
		/// changes nothing.
		/// </summary>
		public Canvas CreateCanvas(int width, int height, bool alpha)
		{
			return new Canvas(width, height);
		}

		/// <summary>
		/// Nothing is pending: GDI+ has drawn everything by the time a draw call returns.
		/// </summary>
		public void Flush()
		{
		}

		public void Dispose()
		{
		}
	}
}
