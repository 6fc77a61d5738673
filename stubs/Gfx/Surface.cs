// Stand-in for the renderer's surface: the drawing target on a canvas.
using System;

namespace Ixrodor.Gfx
{
	/// <summary>
	/// A drawing target on a canvas.
	/// </summary>
	public class Surface : IDisposable
	{
		private readonly Canvas canvas;

		public Surface(Canvas canvas)
		{
			this.canvas = canvas;
		}

		public Canvas Canvas
		{
			get { return canvas; }
		}

		public void Dispose()
		{
		}
	}
}
