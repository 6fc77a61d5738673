/*
 * Presents a canvas on a layered window in three calls that must run in order: UpdateOverlayPrep
 * takes the canvas's device context, UpdateOverlayExec pushes it with per-pixel alpha, and
 * UpdateOverlayPost releases it.
 */
using System;
using System.Drawing;
using Ixrodor.Gfx;
using Ixrodor.Win32;

namespace Ixrodor.Overlay
{
	public sealed class OverlayContext : DisposableImpl
	{
		private Canvas canvas;
		private IntPtr wndhandle;
		private IntPtr devcontext;
		private static BlendFunction AlphaBlendFunction;

		static OverlayContext()
		{
			AlphaBlendFunction.BlendOp = 0;	// AC_SRC_OVER
			AlphaBlendFunction.BlendFlags = 0;
			AlphaBlendFunction.SourceConstantAlpha = 0xFF;
			AlphaBlendFunction.AlphaFormat = 1;	// AC_SRC_ALPHA
		}

		public OverlayContext() { }

		protected override void DisposeImpl() { }

		public bool UpdateOverlayPrep(IntPtr hwnd, Canvas canvas)
		{
			// A zero handle returns false before any DC is taken, so Post must not follow.
			if (hwnd == IntPtr.Zero)
				return false;

			this.wndhandle = hwnd;
			this.canvas = canvas;
			this.devcontext = canvas.GetDC();

			return true;
		}

		public bool UpdateOverlayExec(Rectangle wndBounds)
		{
			bool error = false;

			if (wndhandle != IntPtr.Zero && devcontext != IntPtr.Zero)
			{
				Win32.Point srcpos = Win32.Point.Zero;
				Win32.Size   dstsiz = new Win32.Size(wndBounds.Size);

				// Null screen DC and position leave the window where it is; only its size changes,
				// copied from the canvas's top-left.
				bool ok = User32.UpdateLayeredWindow(wndhandle, IntPtr.Zero, IntPtr.Zero, ref dstsiz, devcontext, ref srcpos, 0, ref AlphaBlendFunction, 2);
				error |= !ok;
			}

			// True means the push failed.
			return error;
		}

		public void UpdateOverlayPost()
		{
			canvas.ReleaseDC();
			canvas = null;
		}
	}
}
