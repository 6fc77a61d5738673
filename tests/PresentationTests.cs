/*
 * Tests that the DWM and cycle-based scheduler and synchronizer pairs present a canvas on a
 * window, that the overlay context reports a failed update across its prep, exec and post calls,
 * how synchronizers step by whole frame intervals, and how relative insets and canvas sizes are
 * computed.
 */
using System;
using System.Drawing;
using Ixrodor.Gfx;
using Ixrodor.Overlay.Synchronization;
using Xunit;

namespace Ixrodor.Overlay.Tests
{
	public class PresentationTests
	{
		private static Synchronizer CreateSync(bool dwm)
		{
			// The flag must choose the same kind here as it does for the scheduler, so that each
			// theory case tests a matching pair.
			return dwm ? (Synchronizer)new DwmSync() : new CycleSync(60, 1);
		}

		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void SchedulerPresentsACanvasOnTheWindow(bool dwm)
		{
			using (LayeredForm form = Ui.Show(new LayeredForm(), new Rectangle(100, 100, 128, 64), Color.Blue))
			using (Device device = new Device())
			using (Canvas canvas = device.CreateCanvas(128, 64, true))
			{
				using (Graphics graphics = Graphics.FromImage(canvas.Bitmap))
					graphics.Clear(Color.Red);
				Scheduler scheduler = dwm ? (Scheduler)new DwmSched(new OverlayContext(), device) : new CycleSched(new OverlayContext(), device);

				Assert.True(scheduler.Flip(CreateSync(dwm), form.Handle, form.Bounds, canvas, 0));
				// The point (160, 130) lies inside the 128 by 64 form at (100, 100), so red
				// replacing the blue background shows that the canvas reached the screen.
				Assert.True(Ui.Until(() => Ui.ScreenPixel(160, 130) == Color.Red.ToArgb()));
			}
		}

		[Fact]
		public void OverlayContextReportsWhetherTheUpdateFailed()
		{
			OverlayContext context = new OverlayContext();
			LayeredForm form = Ui.Show(new LayeredForm(), new Rectangle(100, 100, 128, 64), Color.Blue);
			IntPtr handle = form.Handle;
			using (Canvas canvas = new Device().CreateCanvas(128, 64, true))
			{
				Assert.False(context.UpdateOverlayPrep(IntPtr.Zero, canvas));

				Assert.True(context.UpdateOverlayPrep(handle, canvas));
				// Exec returns true when the update failed, so a live window gives false here and
				// the closed window below gives true.
				Assert.False(context.UpdateOverlayExec(form.Bounds));
				context.UpdateOverlayPost();

				form.Close();
				Assert.True(context.UpdateOverlayPrep(handle, canvas));
				Assert.True(context.UpdateOverlayExec(new Rectangle(100, 100, 128, 64)));
				context.UpdateOverlayPost();
			}
		}

		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void SynchronizerSkipsToFrameBoundariesAndSyncsPastNow(bool dwm)
		{
			Synchronizer sync = CreateSync(dwm);
			long start = sync.NextCompositionTime;
			long interval = sync.CurrentFrameInterval;

			sync.SkipNextFrame();
			Assert.Equal(start + interval, sync.NextCompositionTime);
			// The target is start plus 3.5 intervals, and the next composition time lands on the
			// frame boundary after it, start plus 4 intervals.
			sync.SkipFrames(start + interval * 7 / 2);
			Assert.Equal(start + 4 * interval, sync.NextCompositionTime);

			long now = Win32.Kernel32.QueryPerformanceCounter();
			Assert.True(sync.Sync());
			Assert.True(sync.NextCompositionTime > now);
			Assert.Equal(0, (sync.NextCompositionTime - start) % interval);
		}

		[Fact]
		public void InsetsUnderTwentyPercentStayInPixelsAndCanvasesRoundUpTo64()
		{
			RelativeRectange relative = new RelativeRectange();
			relative.L.Set(199, 1000);
			relative.R.Set(200, 1000);
			relative.T.Set(0, 100);
			relative.B.Set(50, 100);
			// Left 199/1000 stays 199 pixels, giving x 209, while right 200/1000 counts as 20% of
			// 2000, which is 400 pixels, so the width is 1610 - 209 = 1401. Bottom 50/100 takes
			// 100 of the 200 pixel height.
			Assert.Equal(new Rectangle(209, 20, 1401, 100), relative.GetAbsoluteRect(new Rectangle(10, 20, 2000, 200)));

			// 1000 rounds up to 1024, the next multiple of 64, while 64 already is one and stays.
			Assert.Equal(new Size(1024, 64), OverlayUtil.Ceiling(new Size(1000, 64), 64));
		}
	}
}
