// Stand-in for the Windows API's POINT structure.
namespace Ixrodor.Win32
{
	/// <summary>
	/// A point in pixels, as UpdateLayeredWindow takes it.
	/// </summary>
	public struct Point
	{
		public static readonly Point Zero = new Point();

		public int X;
		public int Y;
	}
}
