/*
 * Keeps an overlay above, or pinned to, other windows from a background thread that polls every 50
 * ms while attached and every 200 ms otherwise. Attaching picks the nearest visible captioned
 * window that fully contains the overlay, possibly a containing child of it, and records the
 * overlay's margins to it. While attached, the overlay follows that window's moves and resizes;
 * otherwise it is raised whenever other windows overlap it.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Ixrodor.Win32;

namespace Ixrodor.Overlay
{
	public sealed class OverlayTracker : DisposableImpl
	{
		private readonly LayeredForm form;
		private readonly Thread worker;

		private IntPtr wndDesktop = IntPtr.Zero;
		private IntPtr wndAttached = IntPtr.Zero;
		private Rectangle rectAttached = Rectangle.Empty;
		private RelativeRectange relative;
		private bool _windowAttachEnabled;

		public OverlayTracker(LayeredForm form)
		{
			this.form = form;
			this.worker = new Thread(DoTrackWindow);
			this.form.Shown += Form_Shown;
			this.form.ResizeEnd += Form_ResizeEnd;
			worker.Start();
		}

		protected override void DisposeImpl()
		{
			worker.Join(TimeSpan.FromMilliseconds(500));
		}

		private bool NowTracking
		{
			get
			{
				return wndAttached != IntPtr.Zero;
			}
		}
		
		public bool WindowAttachEnabled
		{
			get { return _windowAttachEnabled; }
			set
			{
				_windowAttachEnabled = value;

				if (value)
				{
					AttachGroundWindow();
				}
				else
				{
					// Disabling drops the attachment at once; the poll loop then only raises the
					// window if SuperTopMostEnabled is set.
					wndAttached = IntPtr.Zero;
				}
			}
		}

		public bool SuperTopMostEnabled
		{
			get; set;
		}

		private void Form_ResizeEnd(object sender, EventArgs e)
		{
			AttachGroundWindow();
		}
		private void Form_Shown(object sender, EventArgs e)
		{
			AttachGroundWindow();
		}
		public void AttachGroundWindow()
		{
			if (!WindowAttachEnabled)
				return;

			IntPtr wndSelf = form.CachedHandle;
			Rectangle rectSelf = form.Bounds;

			IntPtr wndNext = IntPtr.Zero;
			Rectangle rectNext = Rectangle.Empty;

			// EnumWindows visits top-level windows from the top of the z-order, so the first match
			// is the nearest qualifying window.
			User32.EnumWindows((hwnd) =>
			{
				// always skip self
				if (hwnd == wndSelf)
					return true;

				// skip invisible windows
				if (!User32.IsWindowVisible(hwnd))
					return true;

				// skip windows without caption
				if (User32.GetWindowTextLength(hwnd) == 0)
					return true;

				// skip out-of-screen windows
				rectNext = User32.GetWindowRect(hwnd);
				if (!rectNext.IntersectsWith(rectSelf))
					return true;

				// found topmost (2nd ordered in z-order) window
				wndNext = hwnd;
				return false;	// STOP enumerating;
			});

			// Any earlier attachment is cleared, and each return below leaves the overlay
			// unattached.
			wndAttached = IntPtr.Zero;
			if (wndNext == IntPtr.Zero)
				return;	// could not find next

			// The candidate must fully contain the overlay, not just overlap it.
			if (!rectNext.Contains(rectSelf))
				return;	// next window partially shown (wvtcg, notepad)

			if (wndNext == User32.GetDesktopWindow())
				return;	// found a desktop window

			if (User32.GetWindowText(wndNext) == "Program Manager")
				return;	// found explorer.exe child

			// Magic: deep traverse into explorer.exe

			User32.EnumChildWindows(wndNext, (hwnd) =>
			{
				// skip invisible windows
				if (!User32.IsWindowVisible(hwnd))
					return true;

				// skip out-of-screen windows
				Rectangle rectCurrent = User32.GetWindowRect(hwnd);
				if (!rectCurrent.Contains(rectSelf))
					return true;

				// found topmost (2nd ordered in z-order) window
				wndNext = hwnd;
				rectNext = rectCurrent;
				return false;	// STOP enumerating;
			});


			try
			{
				// Margins from each side of the target to the overlay, e.g. a target 0..1000 wide
				// and an overlay 100..900 give l = r = 100.
				int l = rectSelf.Left - rectNext.Left;
				int r = rectNext.Right - rectSelf.Right;
				int t = rectSelf.Top - rectNext.Top;
				int b = rectNext.Bottom - rectSelf.Bottom;

				// Handlers run before the fields change; an exception from one is swallowed and
				// leaves the overlay unattached.
				if (Attached != null)
					Attached(this);

				// found
				this.wndAttached = wndNext;
				this.rectAttached = rectNext;
				this.relative.L.Set(l, rectNext.Width);
				this.relative.R.Set(r, rectNext.Width);
				this.relative.T.Set(t, rectNext.Height);
				this.relative.B.Set(b, rectNext.Height);
			}
			catch
			{
			}
		}

		private void DoTrackWindow()
		{
			Thread.CurrentThread.Name = "Tracker";
			Thread.CurrentThread.IsBackground = true;

			while (!Disposed)
			{
				if (this.WindowAttachEnabled || this.SuperTopMostEnabled)
					this.UpdateWindowLocation();

				Chronos.Sleep(NowTracking ? 50 : 200);
			}
		}

		public event WindowAttachHandler Attached;

		private void UpdateWindowLocation()
		{
			IntPtr self = form.CachedHandle;

			if (this.wndAttached == IntPtr.Zero)
			{
				// Superimposed mode

				IntPtr[] overlays = User32.GetOverlayingWindows(self);
				// Raise only when something overlaps, and only while no mouse button is held.
				if (overlays.Length == 0)
					return;

				if (Control.MouseButtons == MouseButtons.None)
					User32.BringWindowToTop(self);
			}
			else
			{
				// Attached mode

				try
				{
					Rectangle attachedRect = User32.GetWindowRect(this.wndAttached);
					// When the target is unchanged, behave as in superimposed mode.
					if (attachedRect == this.rectAttached)
					{
						IntPtr[] overlays = User32.GetOverlayingWindows(self);
						if (overlays.Length == 0)
							return;

						if (Control.MouseButtons == MouseButtons.None)
							User32.BringWindowToTop(self);
					}
					else
					{
						// attached-window changed

						if (User32.IsIconicMaybe(this.wndAttached))
						{
							// A minimized target ends the attachment.
							this.wndAttached = IntPtr.Zero;
							this.rectAttached = Rectangle.Empty;
							return;
						}

						// transform
						Rectangle rectNew = this.relative.GetAbsoluteRect(attachedRect);

						// commit
						this.rectAttached = attachedRect;
						// Moves and resizes the overlay and keeps it topmost.
						User32.SetWindowPos(self, User32.HWND_TOPMOST,
							rectNew.Left, rectNew.Top, rectNew.Width, rectNew.Height, 0);
					}
				}
				catch
				{
					// Any exception ends the attachment.
					this.wndAttached = IntPtr.Zero;
				}
			}
		}
	}

	/// <summary>
	/// Overlay margins to a target window, each side either fixed in pixels or proportional to the
	/// target's size.
	/// </summary>
	public struct RelativeRectange
	{
		public RelativeValue L;
		public RelativeValue T;
		public RelativeValue R;
		public RelativeValue B;

		public Rectangle GetAbsoluteRect(Rectangle rc)
		{
			// Left and top margins are added inward and right and bottom subtracted, e.g. a target
			// 0..2000 wide with L fixed at 100 and R at weight 0.3 gives 100..1400.
			int l = rc.Left  + L.Get(rc.Width);
			int r = rc.Right - R.Get(rc.Width);
			int t = rc.Top   + T.Get(rc.Height);
			int b = rc.Bottom- B.Get(rc.Height);
			return new Rectangle(l, t, r - l, b - t);
		}

		public struct RelativeValue
		{
			public float Weight;
			public float Length;

			public int Get(int length)
			{
				return (int)(this.Length + length * this.Weight);
			}

			public void Set(int padding, int length)
			{
				// Margins under 20% of the length stay fixed in pixels and larger ones become a
				// fraction: 100 of 1000 stays 100 px, 300 of 1000 becomes weight 0.3.
				if (padding < length * 20 / 100)
				{
					this.Weight = 0;
					this.Length = padding;
				}
				else
				{
					this.Weight = (float)padding / length;
					this.Length = 0;
				}
			}
		}
	}
}
