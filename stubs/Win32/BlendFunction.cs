// Stand-in for the Windows API's BLENDFUNCTION structure.
namespace Ixrodor.Win32
{
	/// <summary>
	/// How UpdateLayeredWindow blends the source pixels onto the screen.
	/// </summary>
	public struct BlendFunction
	{
		public byte BlendOp;
		public byte BlendFlags;
		public byte SourceConstantAlpha;
		public byte AlphaFormat;
	}
}
