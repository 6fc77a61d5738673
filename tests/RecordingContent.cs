using System.Drawing;
using Ixrodor.Visualite;

namespace Ixrodor.Overlay.Tests
{
	/// <summary>
	/// Content that fills its size with red and records what the animator gave it.
	/// </summary>
	internal class RecordingContent : Visualet
	{
		public volatile bool Alpha;
		public Size CanvasSize;
		public volatile int Paints;
		public volatile bool IsDisposed;
		public volatile int PaintThread;

		protected override void OnPaint(Graphics graphics, Size size, Point mouse, long time, bool alpha)
		{
			graphics.FillRectangle(Brushes.Red, 0, 0, size.Width, size.Height);
			this.Alpha = alpha;
			this.CanvasSize = this.Canvas.Size;
			this.Paints++;
			this.PaintThread = System.Threading.Thread.CurrentThread.ManagedThreadId;
		}

		public override void Dispose()
		{
			this.IsDisposed = true;
		}
	}
}
