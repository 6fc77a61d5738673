// Stand-in for the content tree's root visual: it is bound to a device, canvas and surface,
// laid out in a size, and painted each frame through OnPaint, which a derived class overrides.
// This stand-in has no child visuals.
using System;
using System.Drawing;
using Ixrodor.Gfx;

namespace Ixrodor.Visualite
{
	/// <summary>
	/// The root content that an animator binds, sizes and paints.
	/// </summary>
	public class Visualet : IDisposable
	{
		/// <summary>
		/// The device, canvas and surface that the content is bound to; null while unbound.
		/// </summary>
		protected Device Device { get; private set; }
		protected Canvas Canvas { get; private set; }
		protected Surface Surface { get; private set; }

		/// <summary>
		/// The size that the content lays out in.
		/// </summary>
		public Size Size { get; private set; }

		public void Bind(Device device, Canvas canvas, Surface surface)
		{
			this.Device = device;
			this.Canvas = canvas;
			this.Surface = surface;
		}

		public void SizeTo(int width, int height)
		{
			this.Size = new Size(width, height);
		}

		/// <summary>
		/// Takes in child visuals added since the last frame; this stand-in has none.
		/// </summary>
		public void AcceptNewChildren(Device device, Canvas canvas, Surface surface)
		{
		}

		/// <summary>
		/// Clears the canvas to transparent, then draws the content on it through OnPaint.
		/// </summary>
		public void Paint(Device device, Canvas canvas, Surface surface, Point mouse, long time, bool alpha)
		{
			using (Graphics graphics = Graphics.FromImage(canvas.Bitmap))
			{
				graphics.Clear(Color.Transparent);
				OnPaint(graphics, this.Size, mouse, time, alpha);
			}
		}

		/// <summary>
		/// Draws the content. mouse is in window coordinates, time is the frame's target time in
		/// counter ticks, and alpha tells whether the window blends with what lies beneath.
		/// </summary>
		protected virtual void OnPaint(Graphics graphics, Size size, Point mouse, long time, bool alpha)
		{
		}

		public virtual void Dispose()
		{
		}
	}
}
