// Stand-in for the Windows API's user32, which these machines lack: a window manager over this
// process's WinForms windows, where a window handle is a Control's Handle. It keeps the
// top-level windows' z-order (the newest on top, except that a raised window goes on top),
// and shows a layered window's presented pixels as the window's background image. What changes
// a window runs on that window's UI thread through BeginInvoke, since the callers are the flip
// and tracker threads.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Ixrodor.Win32
{
	/// <summary>
	/// Window enumeration, geometry, z-order and layered-window presentation over WinForms.
	/// </summary>
	public static class User32
	{
		public static readonly IntPtr HWND_TOPMOST = new IntPtr(-1);
		private static readonly IntPtr DesktopWindow = new IntPtr(1);

		/// <summary>
		/// Top-level window handles, the top of the z-order first.
		/// </summary>
		private static readonly List<IntPtr> zorder = new List<IntPtr>();

		/// <summary>
		/// Calls callback with each top-level window from the top of the z-order down, until it
		/// returns false.
		/// </summary>
		public static void EnumWindows(Func<IntPtr, bool> callback)
		{
			foreach (IntPtr hwnd in ZOrder())
			{
				if (!callback(hwnd))
					break;
			}
		}

		/// <summary>
		/// Calls callback with each child control of the window, the top one first, until it
		/// returns false.
		/// </summary>
		public static void EnumChildWindows(IntPtr hwnd, Func<IntPtr, bool> callback)
		{
			Control parent = LiveWindow(hwnd);
			if (parent == null)
				return;

			Control[] children = new Control[parent.Controls.Count];
			parent.Controls.CopyTo(children, 0);
			foreach (Control child in children)
			{
				if (child.IsHandleCreated && !callback(child.Handle))
					break;
			}
		}

		public static bool IsWindowVisible(IntPtr hwnd)
		{
			Control window = LiveWindow(hwnd);
			return window != null && window.Visible;
		}

		public static int GetWindowTextLength(IntPtr hwnd)
		{
			return GetWindowText(hwnd).Length;
		}

		/// <summary>
		/// The window's caption, or an empty string for no live window.
		/// </summary>
		public static string GetWindowText(IntPtr hwnd)
		{
			Control window = LiveWindow(hwnd);
			return window == null ? string.Empty : window.Text;
		}

		/// <summary>
		/// The window's bounds in screen coordinates. A minimized form lies at -32000, -32000, as
		/// on Windows. Throws for a handle that is no live window.
		/// </summary>
		public static Rectangle GetWindowRect(IntPtr hwnd)
		{
			Control window = LiveWindow(hwnd);
			if (window == null)
				throw new InvalidOperationException("No live window has the handle " + hwnd + ".");

			Form form = window as Form;
			if (form != null && form.WindowState == FormWindowState.Minimized)
				return new Rectangle(-32000, -32000, form.Width, form.Height);
			if (window.Parent == null)
				return window.Bounds;
			return window.Parent.RectangleToScreen(window.Bounds);
		}

		public static IntPtr GetDesktopWindow()
		{
			return DesktopWindow;
		}

		public static bool IsIconicMaybe(IntPtr hwnd)
		{
			Form form = LiveWindow(hwnd) as Form;
			return form != null && form.WindowState == FormWindowState.Minimized;
		}

		/// <summary>
		/// The visible top-level windows above the window whose bounds intersect its own; none
		/// for a handle that is no live window.
		/// </summary>
		public static IntPtr[] GetOverlayingWindows(IntPtr hwnd)
		{
			List<IntPtr> overlaying = new List<IntPtr>();
			if (LiveWindow(hwnd) == null)
				return overlaying.ToArray();

			Rectangle bounds = GetWindowRect(hwnd);
			foreach (IntPtr above in ZOrder())
			{
				if (above == hwnd)
					break;
				if (IsWindowVisible(above) && GetWindowRect(above).IntersectsWith(bounds))
					overlaying.Add(above);
			}
			return overlaying.ToArray();
		}

		/// <summary>
		/// Puts the window on top of the z-order and brings it to the front on screen.
		/// </summary>
		public static bool BringWindowToTop(IntPtr hwnd)
		{
			Control window = Raise(hwnd);
			return window != null && Post(window, () => window.BringToFront());
		}

		/// <summary>
		/// Moves and resizes the window, and raises it as BringWindowToTop does; this stand-in
		/// is called only with HWND_TOPMOST.
		/// </summary>
		public static bool SetWindowPos(IntPtr hwnd, IntPtr hwndInsertAfter, int x, int y, int cx, int cy, int flags)
		{
			Control window = Raise(hwnd);
			return window != null && Post(window, () =>
			{
				window.Bounds = new Rectangle(x, y, cx, cy);
				window.BringToFront();
			});
		}

		/// <summary>
		/// Shows on the window the region of the source DC's pixels that pptSrc and psize give.
		/// Returns false when hwnd is no live window, or the region lies outside the source
		/// pixels.
		/// </summary>
		public static bool UpdateLayeredWindow(IntPtr hwnd, IntPtr hdcDst, IntPtr pptDst, ref Size psize, IntPtr hdcSrc, ref Point pptSrc, int crKey, ref BlendFunction pblend, int dwFlags)
		{
			Control window = LiveWindow(hwnd);
			Bitmap source = hdcSrc == IntPtr.Zero ? null : GCHandle.FromIntPtr(hdcSrc).Target as Bitmap;
			if (window == null || source == null)
				return false;

			Rectangle region = new Rectangle(pptSrc.X, pptSrc.Y, psize.Width, psize.Height);
			if (region.Width <= 0 || region.Height <= 0 || !new Rectangle(System.Drawing.Point.Empty, source.Size).Contains(region))
				return false;

			Bitmap frame = source.Clone(region, source.PixelFormat);
			bool posted = Post(window, () =>
			{
				Image previous = window.BackgroundImage;
				window.BackgroundImageLayout = ImageLayout.None;
				window.BackgroundImage = frame;
				if (previous != null)
					previous.Dispose();
			});
			if (!posted)
				frame.Dispose();
			return posted;
		}

		/// <summary>
		/// The control whose handle this is, while it has a live window; otherwise null.
		/// </summary>
		private static Control LiveWindow(IntPtr hwnd)
		{
			Control window = hwnd == IntPtr.Zero ? null : Control.FromHandle(hwnd);
			if (window == null || window.IsDisposed || !window.IsHandleCreated)
				return null;
			return window;
		}

		/// <summary>
		/// Runs the change on the window's UI thread without waiting; false when the window is
		/// gone.
		/// </summary>
		private static bool Post(Control window, Action change)
		{
			try
			{
				window.BeginInvoke(change);
				return true;
			}
			catch (InvalidOperationException)
			{
				return false;
			}
		}

		/// <summary>
		/// Moves a live top-level window to the top of the z-order.
		/// </summary>
		private static Control Raise(IntPtr hwnd)
		{
			Control window = LiveWindow(hwnd);
			if (window == null)
				return null;

			ZOrder();
			lock (zorder)
			{
				zorder.Remove(hwnd);
				zorder.Insert(0, hwnd);
			}
			return window;
		}

		/// <summary>
		/// Brings the z-order up to date with the open forms, putting newly opened ones on top,
		/// and returns a copy of it.
		/// </summary>
		private static IntPtr[] ZOrder()
		{
			ICollection open = Application.OpenForms;
			Form[] forms;
			lock (open.SyncRoot)
			{
				forms = new Form[open.Count];
				open.CopyTo(forms, 0);
			}

			List<IntPtr> live = new List<IntPtr>();
			foreach (Form form in forms)
			{
				if (!form.IsDisposed && form.IsHandleCreated)
					live.Add(form.Handle);
			}

			lock (zorder)
			{
				zorder.RemoveAll(hwnd => !live.Contains(hwnd));
				foreach (IntPtr hwnd in live)
				{
					if (!zorder.Contains(hwnd))
						zorder.Insert(0, hwnd);
				}
				return zorder.ToArray();
			}
		}
	}
}
