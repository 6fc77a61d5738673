/*
 * Checks the tracker against User32's simulated z-order and geometry. It must keep the overlay
 * above a window opened later, and attach to the window holding the overlay, following its moves
 * and resizes. It must not attach to a window the overlay reaches past.
 */
using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace Ixrodor.Overlay.Tests
{
	public class OverlayTrackerTests
	{
		[Fact]
		public void SuperTopMostRaisesTheOverlayOverAWindowOpenedOnTopOfIt()
		{
			using (LayeredForm overlay = Ui.Show(new LayeredForm(), new Rectangle(100, 100, 200, 150), Color.Red))
			using (OverlayTracker tracker = new OverlayTracker(overlay))
			using (Form other = Ui.Show(new Form(), new Rectangle(50, 50, 400, 300), Color.Blue))
			{
				// The other form opened last, so User32 put it above the overlay; red at 200,175
				// shows the overlay raised again.
				tracker.SuperTopMostEnabled = true;
				Assert.True(Ui.Until(() => Ui.ScreenPixel(200, 175) == Color.Red.ToArgb()));
			}
		}

		[Fact]
		public void AttachedOverlayFollowsTheWindowThatHoldsItUntilItCloses()
		{
			Form target = Ui.Show(new Form { Text = "target" }, new Rectangle(100, 100, 600, 400), Color.Blue);
			using (LayeredForm overlay = Ui.Show(new LayeredForm(), new Rectangle(160, 140, 300, 200), Color.Red))
			using (OverlayTracker tracker = new OverlayTracker(overlay))
			{
				int attached = 0;
				tracker.Attached += attachedTracker => attached++;
				tracker.WindowAttachEnabled = true;
				Assert.Equal(1, attached);

				target.Location = new Point(200, 150);
				Assert.True(Ui.Until(() => overlay.Bounds == new Rectangle(260, 190, 300, 200)));
				// The left and top insets, under 20% of the side, stay in pixels; the right and
				// bottom ones, at 40%, scale with the target.
				target.Size = new Size(1200, 800);
				// 60 + 660 + 480 = 1200 and 40 + 440 + 320 = 800, where 480 and 320 are 40% of the
				// new sides.
				Assert.True(Ui.Until(() => overlay.Bounds == new Rectangle(260, 190, 660, 440)));

				target.Close();
				using (Form partial = Ui.Show(new Form { Text = "partial" }, new Rectangle(200, 150, 400, 300), Color.Blue))
				{
					// The overlay, out to 920,630, reaches past partial's 600,450, so re-enabling
					// attaches nothing and its bounds stay put.
					tracker.WindowAttachEnabled = true;
					partial.Location = new Point(300, 300);
					Ui.Pump(500);
					Assert.Equal(1, attached);
					Assert.Equal(new Rectangle(260, 190, 660, 440), overlay.Bounds);
				}
			}
		}
	}
}
