// Stand-in for the Windows API's UNSIGNED_RATIO structure of the DWM timing info.
namespace Ixrodor.Win32.Dwm
{
	/// <summary>
	/// A rate as numerator over denominator.
	/// </summary>
	public struct UNSIGNED_RATIO
	{
		public uint uiNumerator;
		public uint uiDenominator;
	}
}
