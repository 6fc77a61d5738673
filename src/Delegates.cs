using System.Drawing;
using System.Windows.Forms;

namespace Ixrodor.Overlay
{
	/// <summary>
	/// Raised with the new location after a position change.
	/// </summary>
	public delegate void PointValueChangedHandler(Point location);
	public delegate void SizeValueChangedHandler(Size size);

	public delegate void IntValueChangedHandler(int value);

	/// <summary>
	/// Receives screen coordinates and returns the hit-test result as an int, so callers can report
	/// which part of the overlay lies under that point.
	/// </summary>
	public delegate int HitTestHandler(int x, int y);

	/// <param name="tracker">The tracker handling the window.</param>
	public delegate void WindowAttachHandler(OverlayTracker tracker);

	/// <returns>
	/// 	<para>True to halt message processing (eat the message).</para>
	/// 	<para>False to allow default processing.</para>
	/// </returns>
	public delegate bool WndMsgHandler(Form form, ref Message msg);
}
