using System;
using System.Drawing;
using System.Windows.Forms;

namespace Ixrodor.Overlay
{
	/// <summary>
	/// The overlay window: a form created with the WS_EX_LAYERED style, so that
	/// UpdateLayeredWindow can present on it. It keeps its handle and screen bounds for the
	/// flip and tracker threads, which must not touch the control.
	/// </summary>
	public class LayeredForm : Form
	{
		private const int WS_EX_LAYERED = 0x00080000;
		private const int WM_DWMCOMPOSITIONCHANGED = 0x031E;

		private readonly object boundsLock = new object();
		private volatile IntPtr cachedHandle;
		private Rectangle cachedBounds;

		/// <summary>
		/// Raised with the new size whenever the window's size changes.
		/// </summary>
		public event SizeValueChangedHandler WindowSizeChanged;
		/// <summary>
		/// Raised when the window is told that desktop composition was turned on or off.
		/// </summary>
		public event Action WindowCompositionChanged;

		/// <summary>
		/// The window handle, or IntPtr.Zero while the window has none.
		/// </summary>
		public IntPtr CachedHandle
		{
			get { return cachedHandle; }
		}

		/// <summary>
		/// The window's screen bounds as of its latest move or resize.
		/// </summary>
		public Rectangle CachedBounds
		{
			get { lock (boundsLock) return cachedBounds; }
		}

		protected override CreateParams CreateParams
		{
			get
			{
				CreateParams cp = base.CreateParams;
				cp.ExStyle |= WS_EX_LAYERED;
				return cp;
			}
		}

		protected override void OnHandleCreated(EventArgs e)
		{
			cachedHandle = Handle;
			KeepBounds();
			base.OnHandleCreated(e);
		}

		protected override void OnHandleDestroyed(EventArgs e)
		{
			cachedHandle = IntPtr.Zero;
			base.OnHandleDestroyed(e);
		}

		protected override void OnLocationChanged(EventArgs e)
		{
			KeepBounds();
			base.OnLocationChanged(e);
		}

		protected override void OnSizeChanged(EventArgs e)
		{
			KeepBounds();
			base.OnSizeChanged(e);
			SizeValueChangedHandler handler = WindowSizeChanged;
			if (handler != null)
				handler(Size);
		}

		protected override void WndProc(ref Message m)
		{
			if (m.Msg == WM_DWMCOMPOSITIONCHANGED)
			{
				Action handler = WindowCompositionChanged;
				if (handler != null)
					handler();
			}
			base.WndProc(ref m);
		}

		private void KeepBounds()
		{
			lock (boundsLock)
				cachedBounds = Bounds;
		}
	}
}
