// Stand-in for the Windows API's SIZE structure.
namespace Ixrodor.Win32
{
	/// <summary>
	/// A size in pixels, as UpdateLayeredWindow takes it.
	/// </summary>
	public struct Size
	{
		public int Width;
		public int Height;

		public Size(System.Drawing.Size size)
		{
			this.Width = size.Width;
			this.Height = size.Height;
		}
	}
}
