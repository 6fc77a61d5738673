using System;
using System.Drawing;
using Ixrodor.Visualite;

namespace Ixrodor.Overlay.Example
{
	/// <summary>
	/// The example's content: a frame around the overlay, a ball that swings from side to side
	/// with the time, and a cross at the mouse position.
	/// </summary>
	public class DemoContent : Visualet
	{
		protected override void OnPaint(Graphics graphics, Size size, Point mouse, long time, bool alpha)
		{
			double seconds = (double)time / Win32.Kernel32.PerformanceFrequency;
			using (Pen frame = new Pen(Color.FromArgb(200, Color.DeepSkyBlue), 6))
				graphics.DrawRectangle(frame, 3, 3, size.Width - 6, size.Height - 6);

			int diameter = Math.Min(size.Width, size.Height) / 4;
			int x = (int)((Math.Sin(seconds * 2) + 1) / 2 * (size.Width - diameter));
			using (Brush ball = new SolidBrush(Color.FromArgb(220, Color.OrangeRed)))
				graphics.FillEllipse(ball, x, (size.Height - diameter) / 2, diameter, diameter);

			graphics.DrawLine(Pens.Lime, mouse.X - 10, mouse.Y, mouse.X + 10, mouse.Y);
			graphics.DrawLine(Pens.Lime, mouse.X, mouse.Y - 10, mouse.X, mouse.Y + 10);
		}
	}
}
