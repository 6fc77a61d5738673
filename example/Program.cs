/*
 * Runs the example: a target form with a borderless layered overlay inside it, an animator
 * painting DemoContent on the overlay, and a tracker keeping it on top and attached. All of it
 * starts once the target is shown and stops when the target closes. Meanwhile a one-second timer
 * prints the frame count and the overlay's bounds.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Ixrodor.Gfx;

namespace Ixrodor.Overlay.Example
{
	/// <summary>
	/// The host's part: a captioned target window, and an animated overlay inside it that keeps
	/// on top and follows the target. Closing the target ends the program.
	/// </summary>
	public static class Program
	{
		[STAThread]
		public static void Main()
		{
			Form target = new Form();
			target.Text = "Ixrodor.Overlay example";
			target.StartPosition = FormStartPosition.Manual;
			target.Bounds = new Rectangle(100, 100, 640, 480);

			LayeredForm overlay = new LayeredForm();
			overlay.FormBorderStyle = FormBorderStyle.None;
			overlay.ShowInTaskbar = false;
			overlay.StartPosition = FormStartPosition.Manual;
			// At 180,180 and 480 by 320, the overlay lies wholly inside the target's 100,100 to
			// 740,580, so the target is the window beneath it.
			overlay.Bounds = new Rectangle(180, 180, 480, 320);

			OverlayAnimator animator = new OverlayAnimator(overlay, new Device(), new DemoContent());
			OverlayTracker tracker = new OverlayTracker(overlay);
			int frames = 0;
			animator.WindowUpdated += () => Interlocked.Increment(ref frames);
			tracker.Attached += attached => Console.WriteLine("Attached to the window beneath the overlay.");

			System.Windows.Forms.Timer report = new System.Windows.Forms.Timer();
			report.Interval = 1000;
			report.Tick += (sender, e) => Console.WriteLine("frames: {0}, overlay: {1}", Volatile.Read(ref frames), overlay.Bounds);

			target.Shown += (sender, e) =>
			{
				tracker.SuperTopMostEnabled = true;
				tracker.WindowAttachEnabled = true;
				overlay.Show();
				report.Start();
			};
			target.FormClosed += (sender, e) =>
			{
				report.Stop();
				overlay.Close();
				tracker.Dispose();
				Console.WriteLine("Closed: animator disposed {0}, tracker disposed {1}.", animator.Disposed, tracker.Disposed);
			};
			Application.Run(target);
		}
	}
}
