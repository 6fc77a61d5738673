// Stand-in for the renderer's canvas, on System.Drawing: its pixels are a 32-bpp premultiplied
// ARGB bitmap, and its device context is a handle by which User32.UpdateLayeredWindow finds them.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace Ixrodor.Gfx
{
	/// <summary>
	/// A block of pixels that surfaces draw on and a layered window presents.
	/// </summary>
	public class Canvas : IDisposable
	{
		private readonly Bitmap bitmap;
		private GCHandle devcontext;

		public Canvas(int width, int height)
		{
			this.bitmap = new Bitmap(width, height, PixelFormat.Format32bppPArgb);
		}

		public Size Size
		{
			get { return bitmap.Size; }
		}

		/// <summary>
		/// The canvas's pixels.
		/// </summary>
		public Bitmap Bitmap
		{
			get { return bitmap; }
		}

		/// <summary>
		/// Returns a device context for the pixels, valid until ReleaseDC.
		/// </summary>
		public IntPtr GetDC()
		{
			if (!devcontext.IsAllocated)
				devcontext = GCHandle.Alloc(bitmap);
			return GCHandle.ToIntPtr(devcontext);
		}

		public void ReleaseDC()
		{
			if (devcontext.IsAllocated)
				devcontext.Free();
		}

		/// <summary>
		/// Returns a surface that draws on this canvas; the flag changes nothing here.
		/// </summary>
		public Surface CreateSurface(bool alpha)
		{
			return new Surface(this);
		}

		public void Dispose()
		{
			ReleaseDC();
			bitmap.Dispose();
		}
	}
}
