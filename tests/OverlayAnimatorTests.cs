/*
 * Drives the animator on real layered forms. The tests check that frames are presented and counted
 * through WindowUpdated and that the content gets the window's size. They check that a resize
 * reaches the content, that buffering and composition settings still give frames, and that
 * negative settings throw. They also check that changes from another thread never stall frames and
 * that InvokeAsync work runs on the painting thread. Closing the form disposes the animator and
 * its content.
 */
using System;
using System.Drawing;
using System.Threading;
using Ixrodor.Gfx;
using Xunit;

namespace Ixrodor.Overlay.Tests
{
	public class OverlayAnimatorTests
	{
		private static readonly int Red = Color.Red.ToArgb();
		/// <summary>
		/// Counts frames from every animator this instance makes. It is raised with Interlocked and
		/// read with Volatile, so the count holds whichever thread raises WindowUpdated.
		/// </summary>
		private int frames;

		private OverlayAnimator Animate(LayeredForm form, Device device, RecordingContent content)
		{
			OverlayAnimator animator = new OverlayAnimator(form, device, content);
			animator.WindowUpdated += () => Interlocked.Increment(ref frames);
			return animator;
		}

		/// <summary>
		/// Waits for three more presented frames.
		/// </summary>
		private bool FramesArrive()
		{
			// Counting from the current total proves frames keep coming, not ones shown before the
			// call.
			int start = Volatile.Read(ref frames);
			return Ui.Until(() => Volatile.Read(ref frames) >= start + 3);
		}

		[Fact]
		public void AnimatedOverlayShowsItsContentUntilItCloses()
		{
			LayeredForm form = new LayeredForm();
			RecordingContent content = new RecordingContent();
			OverlayAnimator animator = Animate(form, new Device(), content);
			// NaN makes the range check fail if WaitForULW never fires.
			double secondsLeft = double.NaN;
			animator.WaitForULW += seconds => secondsLeft = seconds;
			Ui.Show(form, new Rectangle(100, 100, 200, 150), Color.Blue);

			Assert.True(FramesArrive());
			// 200,175 is the centre of the window placed at 100,100 with size 200 by 150.
			Assert.True(Ui.Until(() => Ui.ScreenPixel(200, 175) == Red));
			Assert.Equal(new Size(200, 150), content.Size);
			// 256 and 192 are the window's 200 and 150 raised to multiples of 64.
			Assert.Equal(new Size(256, 192), content.CanvasSize);
			Assert.True(content.Alpha);
			Assert.InRange(secondsLeft, -1, 1);

			form.Close();
			Assert.True(animator.Disposed);
			Assert.True(content.IsDisposed);
			int paints = content.Paints;
			// Pumping for 200 ms after the close must bring no further paints.
			Ui.Pump(200);
			Assert.Equal(paints, content.Paints);
		}

		[Fact]
		public void ResizeGivesTheContentTheNewSize()
		{
			LayeredForm form = new LayeredForm();
			RecordingContent content = new RecordingContent();
			Animate(form, new Device(), content);
			Ui.Show(form, new Rectangle(100, 100, 200, 150), Color.Blue);
			Assert.True(FramesArrive());

			form.Size = new Size(300, 100);
			Assert.True(Ui.Until(() => content.Size == new Size(300, 100) && content.CanvasSize == new Size(320, 128)));
			// At x 390 the point lies past the old right edge at 300 but inside the new one at
			// 400, so red there shows the wider frame.
			Assert.True(Ui.Until(() => Ui.ScreenPixel(390, 190) == Red));
			form.Close();
		}

		[Theory]
		[InlineData(false, "1")]
		[InlineData(true, "0")]
		public void BufferingAndCompositionSettingsStillPresentFrames(bool doubleBuffered, string composition)
		{
			// 0 makes DwmApi report composition off, so content.Alpha must then be false.
			Environment.SetEnvironmentVariable("IXRODOR_DWM_COMPOSITION", composition);
			try
			{
				LayeredForm form = new LayeredForm();
				RecordingContent content = new RecordingContent();
				Animate(form, new Device(), content).DoubleBuffered = doubleBuffered;
				Ui.Show(form, new Rectangle(100, 100, 200, 150), Color.Blue);

				Assert.True(FramesArrive());
				Assert.True(Ui.Until(() => Ui.ScreenPixel(200, 175) == Red));
				Assert.Equal(composition != "0", content.Alpha);
				form.Close();
			}
			finally
			{
				// Cleared in finally so that later tests see composition on again.
				Environment.SetEnvironmentVariable("IXRODOR_DWM_COMPOSITION", null);
			}
		}

		[Fact]
		public void NegativeFrameRateOrSpinSliceIsRefused()
		{
			using (LayeredForm form = new LayeredForm())
			using (OverlayAnimator animator = new OverlayAnimator(form, new Device(), new RecordingContent()))
			{
				Assert.Throws<ArgumentOutOfRangeException>(() => animator.FrameRate = -1);
				Assert.Throws<ArgumentOutOfRangeException>(() => animator.SpinSlice = -1);
			}
		}

		[Fact]
		public void SettingsChangedWhileAnimatingNeverStopTheFrames()
		{
			LayeredForm form = new LayeredForm();
			OverlayAnimator animator = Animate(form, new Device(), new RecordingContent());
			animator.DoubleBuffered = false;
			Ui.Show(form, new Rectangle(100, 100, 200, 150), Color.Blue);
			Assert.True(FramesArrive());

			bool changing = true;
			// Rewrites the settings about every millisecond on a thread of its own while the UI
			// pumps for 1.5 s.
			Thread changer = new Thread(() =>
			{
				while (Volatile.Read(ref changing))
				{
					animator.FrameRate = 60;
					animator.Vsync = false;
					Thread.Sleep(1);
				}
			});
			changer.Start();
			Ui.Pump(1500);
			Volatile.Write(ref changing, false);
			changer.Join();

			Assert.True(FramesArrive());
			form.Close();
		}

		[Fact]
		public void InvokeAsyncRunsOnTheRenderThreadPastAThrowingHandler()
		{
			LayeredForm form = new LayeredForm();
			Device device = new Device();
			RecordingContent content = new RecordingContent();
			OverlayAnimator animator = Animate(form, device, content);
			Ui.Show(form, new Rectangle(100, 100, 200, 150), Color.Blue);
			Assert.True(FramesArrive());

			object[] seen = null;
			// The first callback throws. The second must still run, receive the animator and
			// device, and run on the thread that painted the content.
			animator.InvokeAsync((controller, handedDevice) => { throw new InvalidOperationException(); });
			animator.InvokeAsync((controller, handedDevice) => seen = new object[] { controller, handedDevice, Thread.CurrentThread.ManagedThreadId });
			Assert.True(Ui.Until(() => seen != null));
			Assert.Same(animator, seen[0]);
			Assert.Same(device, seen[1]);
			Assert.Equal(content.PaintThread, seen[2]);
			Assert.True(FramesArrive());
			form.Close();
		}
	}
}
