/*
 * Drives a layered overlay window with two background threads that start on the form's Load. The
 * render thread takes resize requests and queued callbacks, paints motherlet onto a canvas for a
 * target time, and hands that canvas to the flip thread. The flip thread waits on the current
 * Synchronizer and pushes the canvas to the window. The two threads trade canvases through the
 * flipcontext slot and the signalFlip/signalDone events, and an optional second surface lets
 * painting and presenting overlap. A setting change drops the cached Synchronizer so the render
 * thread builds a fresh one, and closing the form disposes the animator.
 */
using System;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Ixrodor.Gfx;
using Ixrodor.Overlay.Synchronization;
using Ixrodor.Visualite;
using Ixrodor.Win32;
using Size = System.Drawing.Size;
using Point = System.Drawing.Point;

namespace Ixrodor.Overlay
{
	public sealed class OverlayAnimator : DisposableImpl
	{
		private readonly LayeredForm form;
		private readonly Device device;
		private readonly Visualet motherlet;
		private readonly Thread animator;
		private readonly Thread flipper;

		private readonly ConcurrentQueue<CallbackHandler> callbacks = new ConcurrentQueue<CallbackHandler>();
		/// <summary>
		/// Latest requested window size, written by the UI thread and taken once by the render
		/// thread; a newer request replaces one not yet taken.
		/// </summary>
		private DrawContext newcontext;
		/// <summary>
		/// alphaEnabled is the caller's wish and alphaCapable follows desktop composition; a frame
		/// is painted with alpha only when both are true.
		/// </summary>
		private volatile bool alphaEnabled = true;
		private volatile bool alphaCapable;
		private bool vsync = true;
		private bool dblbuf;
		private volatile bool immediately;
		private int framerate = 60;
		private int spinslice = 10;
		/// <summary>
		/// Shared by both threads and the setters; null means the render thread must build a new
		/// one in RefreshSync.
		/// </summary>
		private Synchronizer sync;

		/// <summary>
		/// Hand-off slot from the render thread to the flip thread; a null seen by the flip thread
		/// after signalFlip means stop.
		/// </summary>
		private FlipContext flipcontext;
		/// <summary>
		/// signalFlip tells the flip thread a canvas is ready; signalDone tells the render thread
		/// the flip thread has finished with the last one.
		/// </summary>
		private readonly EventWaitHandle signalFlip = Chronos.CreateAutoResetEvent(false);
		private readonly EventWaitHandle signalDone = Chronos.CreateAutoResetEvent(false);

		public event Action WindowUpdated;
		public event Action<double> WaitForULW;

		public OverlayAnimator(LayeredForm form, Device device, Visualet motherlet)
		{
			this.DoubleBuffered = true;
			this.form       = form;
			this.device     = device;
			this.motherlet  = motherlet;
			this.form.Load              += OverlayForm_Load;
			this.form.FormClosed        += OverlayForm_FormClosed;
			this.form.WindowSizeChanged += OverlayForm_WindowSizeChanged;
			this.form.WindowCompositionChanged += OverlayForm_WindowCompositionChanged;
			this.animator   = Chronos.CreateThread(DoAnimate);
			this.flipper    = Chronos.CreateThread(DoFlipSurface);

			if (form.Width > 0 && form.Height > 0)
			{
				// Even if the window is still hidden, its size may be already set.
				Interlocked.Exchange(ref newcontext, new DrawContext(form.Size));
			}
		}

		/// <summary>
		/// Wakes a CycleSync sleep so the render loop notices Disposed sooner, waits for that
		/// thread to end, then disposes the Visualet and device it was using.
		/// </summary>
		protected override void DisposeImpl()
		{
			this.sync?.CancelWait();
			try { animator.Join(); }
			catch { }
			motherlet.Dispose();
			device.Dispose();
		}

		private void OverlayForm_Load(object sender, EventArgs e)
		{
			if (DwmApi.Available)
			{
				// Composition state is read before the threads start, so the first RefreshSync
				// already sees it.
				DwmApi.DwmEnableMMCSS_NoThrow(true);
				OverlayForm_WindowCompositionChanged();
			}
			
			animator.Start();
			flipper.Start();
		}

		private void OverlayForm_FormClosed(object sender, FormClosedEventArgs e)
		{
			Dispose();
		}

		public Visualet Motherlet { get { return motherlet; } }

		public bool AlphaBlendingEnabled
		{
			get { return alphaEnabled; }
			set
			{
				alphaEnabled = value;
				// Dropping the synchronizer makes the render thread build one with the new setting
				// on its next pass.
				this.sync = null;
				UpdateImmediately();
			}
		}
		public bool Vsync
		{
			get { return vsync; }
			set
			{
				vsync = value;
				this.sync = null;
				UpdateImmediately();
			}
		}
		public int FrameRate
		{
			get { return framerate; }
			set
			{
				if (value < 0)
					throw new ArgumentOutOfRangeException("value");

				framerate = value;
				this.sync = null;
				UpdateImmediately();
			}
		}
		public int SpinSlice
		{
			get { return spinslice; }
			set
			{
				if (value < 0)
					throw new ArgumentOutOfRangeException();

				spinslice = value;
				this.sync = null;
				UpdateImmediately();
			}
		}
		public bool DoubleBuffered
		{
			get { return dblbuf; }
			set
			{
				dblbuf = value;
				UpdateImmediately();
			}
		}

		private void OverlayForm_WindowCompositionChanged()
		{
			// Used on every frame to decide alpha and by RefreshSync when it chooses a DWM-timed
			// synchronizer.
			alphaCapable = DwmApi.IsCompositionEnabled();
		}

		private void OverlayForm_WindowSizeChanged(Size size)
		{
			// Only the newest size matters; the render thread resizes its surfaces on its next
			// pass.
			Interlocked.Exchange(ref newcontext, new DrawContext(size));
			UpdateImmediately();
		}

		public void InvokeAsync(CallbackHandler handler)
		{
			// The handler runs later on the render thread, between frames, with the device.
			callbacks.Enqueue(handler);
			UpdateImmediately();
		}

		public void UpdateImmediately()
		{
			if (Disposed)
				return;

			// Wakes a CycleSync sleep so the next frame starts early; does nothing while no
			// synchronizer is cached.
			this.sync?.CancelWait();
		}

		private static void PromoteThreadPriority(bool timeCritical)
		{
			// Priorities are raised only on multicore machines; the flip thread also asks for
			// time-critical priority and logs the Win32 error if that fails.
			if (ProcessorInfo.MulticoreAvailable)
			{
				// Enforcing foreground execution
				Thread.CurrentThread.Priority = System.Threading.ThreadPriority.Highest;
				// Enforcing realtime execution
				if (timeCritical && !Kernel32.SetThreadPriority(Kernel32.GetCurrentThread(), Win32.ThreadPriority.TimeCritical))
					Console.WriteLine("FAILED TO CALL SetThreadPriority: Error = 0x{0:X}", Marshal.GetLastWin32Error());
			}
		}

		private static void Swap<T>(ref T left, ref T right)
		{
			T tmp = left; left = right; right = tmp;
		}

		private void DoAnimate()
		{
			Thread.CurrentThread.Name = "Animator:Render";
			Thread.CurrentThread.IsBackground = true;

			PromoteThreadPriority(false);
			
			// keep the display turned on while this thread is animating.
			Kernel32.SetThreadExecutionState(
				ExecutionState.Continuous | ExecutionState.DisplayRequired);
			
			Surface psurface = null;	// primary surface (current surface to be painted)
			Surface ssurface = null;	// secondary surface (offscreen canvas to be composited)
			try
			{
				// Surfaces are passed by reference so the finally block can dispose whichever ones
				// exist, even after an exception.
				DoAnimate(ref psurface, ref ssurface);
			}
			catch (Exception e)
			{
				Console.WriteLine("ANIMATER DETECTED AN UNEXPECTED EXCEPTION!!!");
				Console.Write(e);
			}
			finally
			{
				// Shutdown order: release the display request, unbind the Visualet, publish a null
				// context so the flip thread leaves its loop, wait up to a second for its final
				// signalDone, then dispose the surfaces and their canvases.
				Kernel32.SetThreadExecutionState(ExecutionState.Continuous);
				motherlet.Bind(null, null, null);
				Interlocked.Exchange(ref flipcontext, null);
				signalFlip.Set();
				signalDone.WaitOne(1000);
				if (psurface != null)
				{
					Utility.DisposeIfNotNull(psurface);
					Utility.DisposeIfNotNull(psurface.Canvas);
					psurface = null;
				}
				if (ssurface != null)
				{
					Utility.DisposeIfNotNull(ssurface);
					Utility.DisposeIfNotNull(ssurface.Canvas);
					ssurface = null;
				}
			}
		}

		private Synchronizer RefreshSync()
		{
			// Returns the cached synchronizer; a setter or a failed flip clears it to force a
			// rebuild here.
			if (this.sync != null)
				return this.sync;

			// The DWM timing path is used only with Vsync on and while desktop composition is on.
			// Otherwise the fixed frame rate and spin slice are used.
			if (vsync && DwmSync.Available && alphaCapable)
				return this.sync = new DwmSync();

			return this.sync = new CycleSync(framerate, spinslice);
		}

		private void DoAnimate(ref Surface psurface, ref Surface ssurface)
		{
			PerformanceWatch pwatch = new PerformanceWatch(TimeSpan.FromSeconds(2), 50);
			FlipContext flipctxt = null;
			while (!Disposed)
			{
				AcceptUpdatedObjects(device, ref psurface, ref ssurface);
				ProcessAsyncCallbacks(device);

				Synchronizer sync = RefreshSync();

				// There is no surface until the first size arrives, so the loop only polls for
				// one.
				if (psurface == null)
				{
					Thread.Yield();
					continue;
				}

				// With a secondary surface the frame is shown one interval later, because the flip
				// thread is still presenting the previous one; e.g. a next composition at 1000
				// ticks with an interval of 166 targets 1166.
				long tgttime = sync.NextCompositionTime;
				if (ssurface != null)
					tgttime += sync.CurrentFrameInterval;

				pwatch.Start();
				bool alpha = alphaEnabled && alphaCapable;
				motherlet.AcceptNewChildren(device, psurface.Canvas, psurface);
				RenderSurface(device, psurface.Canvas, psurface, tgttime, alpha);
				pwatch.Finish();

				// Before publishing, wait until the flip thread has released the canvas it took
				// last time; AcceptUpdatedObjects sets signalDone once when it creates the
				// secondary surface, so the first wait passes.
				if (ssurface != null)
					signalDone.WaitOne();   // Wait until FlipSurface is done

				// The exchange below returns whatever the flip thread left in the slot (an earlier
				// context or null), so contexts are reused and a new one is made only when none
				// came back.
				if (flipctxt == null)
					flipctxt = new FlipContext();
				flipctxt.Canvas = psurface.Canvas;
				flipctxt.TargetTime = tgttime;
				flipctxt = Interlocked.Exchange(ref flipcontext, flipctxt);
				signalFlip.Set();
				// Single-buffered: wait for the flip so the next Paint cannot touch the canvas
				// being pushed. Double-buffered: paint the other surface next while this one is
				// presented.
				if (ssurface == null)
					signalDone.WaitOne();	// waits until FlipSurface is done
				else
					Swap(ref psurface, ref ssurface);
			}
		}

		private void DoFlipSurface()
		{
			Thread.CurrentThread.Name = "Animator:Flip";
			Thread.CurrentThread.IsBackground = true;

			PromoteThreadPriority(true);
			
			// Flips always go through CycleSched with its own OverlayContext, whichever
			// synchronizer is active.
			Scheduler flipper = new CycleSched(new OverlayContext(), device);

			FlipContext flipctxt = null;
			while (!Disposed)
			{
				signalFlip.WaitOne();

				// Puts back the context used last time for the render thread to reuse and takes
				// the new one; null means the render thread is shutting down.
				FlipContext next = Interlocked.Exchange(ref flipcontext, flipctxt);
				if (next == null)
					break;
				flipctxt = next;

				Canvas canvas = next.Canvas;
				long targetTime = next.TargetTime;

				FireWaitForULW(targetTime);
				// Read once, because a setter on the UI thread may clear the field at any moment.
				Synchronizer sync = this.sync;
				if (sync != null)
				{
					// A failed flip drops the synchronizer, so the render thread builds another.
					if (!flipper.Flip(sync, form.CachedHandle, form.CachedBounds, canvas, targetTime))
						this.sync = null;

					// The canvas is released before WindowUpdated is raised, so rendering resumes
					// without waiting on handlers.
					signalDone.Set();
					FireWindowUpdated();
				}
				else
					signalDone.Set();	// no flip while a setting rebuilds sync, but the canvas is free again
			}
			// A final release, so the render thread's shutdown wait does not run to its timeout.
			signalDone.Set();
		}

		private void FireWaitForULW(long targetTime)
		{
			Action<double> handler = WaitForULW;
			if (handler != null)
			{
				// Time left until the target in seconds: 160000 ticks at a frequency of 10000000
				// gives 0.016; the value is negative if the target has passed.
				long delta = targetTime - Kernel32.QueryPerformanceCounter();
				handler((double)delta / Kernel32.PerformanceFrequency);
			}
		}

		private void FireWindowUpdated()
		{
			Action handler = WindowUpdated;
			if (handler != null)
				handler();
		}

		private void AcceptUpdatedObjects(Device device, ref Surface psurface, ref Surface ssurface)
		{
			// A cheap read comes first; the exchange then takes the request, so a size posted
			// meanwhile is kept for the next pass.
			DrawContext context = newcontext;
			if (context != null)
			{
				context = Interlocked.Exchange(ref newcontext, null);

				Size sz = context.wndsize;
				// The canvas is rounded up to 64-pixel multiples, e.g. 1000x700 becomes 1024x704,
				// so small resizes reuse it; the Visualet still gets the exact size.
				Size newSize = OverlayUtil.Ceiling(sz, 64);
				if (psurface == null || psurface.Canvas.Size != newSize)
				{
					if (psurface != null)
					{
						Utility.DisposeIfNotNull(psurface);
						Utility.DisposeIfNotNull(psurface.Canvas);
					}
					psurface = device.CreateCanvas(newSize.Width, newSize.Height, true).CreateSurface(true);
					motherlet.Bind(device, psurface.Canvas, psurface);
				}
				motherlet.SizeTo(sz.Width, sz.Height);
			}

			if (psurface != null)
			{
				Size canvSize = psurface.Canvas.Size;

				// Destroy current secondary surface if it cannot be shared with the current primary one.
				if (ssurface != null)
				{
					// A secondary surface must match the primary's size; before disposing it, wait
					// up to a second for the flip thread to release it.
					if (!DoubleBuffered || ssurface.Canvas.Size != canvSize)
					{
						signalDone.WaitOne(1000);
						Utility.DisposeIfNotNull(ssurface);
						Utility.DisposeIfNotNull(ssurface.Canvas);
						ssurface = null;
					}
				}

				// Recreate secondary surface
				if (DoubleBuffered && ssurface == null)
				{
					ssurface = device.CreateCanvas(canvSize.Width, canvSize.Height, true).CreateSurface(true);
					// Primes signalDone so the first double-buffered wait in DoAnimate does not
					// block.
					signalDone.Set();
				}
			}
		}
		
		private void ProcessAsyncCallbacks(Device device)
		{
			// Each callback is isolated: an exception is swallowed and the rest still run.
			if (callbacks.Count > 0)
			{
				CallbackHandler callback;
				while (callbacks.TryDequeue(out callback))
				{
					try
					{
						callback.Invoke(this, device);
					}
					catch (Exception) { }
				}
			}
		}
		private void RenderSurface(Device device, Canvas canvas, Surface surface, long time, bool alpha)
		{
			// The cursor is converted to window coordinates: screen (500,300) with the window at
			// (400,200) gives (100,100).
			Point mousePosition = Cursor.Position;
			Point windowPosition = form.CachedBounds.Location;
			mousePosition.X -= windowPosition.X;
			mousePosition.Y -= windowPosition.Y;

			try
			{
				this.motherlet.Paint(device, canvas, surface, mousePosition, time, alpha);
			}
			catch (InvalidOperationException e)
			{
				// A paint failure of this type is logged, and the frame is still handed to the
				// flip thread.
				Console.Error.Write(e.ToString());
			}
		}

		/// <summary>
		/// Immutable size request passed from the UI thread to the render thread.
		/// </summary>
		private class DrawContext
		{
			public readonly Size wndsize;

			public DrawContext(Size sz)
			{
				wndsize = sz;
			}
		}

		/// <summary>
		/// Canvas and target time for one flip; instances cycle between the two threads through
		/// flipcontext.
		/// </summary>
		private sealed class FlipContext
		{
			public Canvas Canvas;
			public long TargetTime;
		}
	}
}
