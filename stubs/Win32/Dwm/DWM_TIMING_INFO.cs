// Stand-in for the Windows API's DWM_TIMING_INFO structure, with the fields that the library reads.
using System.Runtime.InteropServices;

namespace Ixrodor.Win32.Dwm
{
	/// <summary>
	/// The compositor's timing, filled by DwmApi.DwmGetCompositionTimingInfo_NoThrow.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct DWM_TIMING_INFO
	{
		public int cbSize;
		public UNSIGNED_RATIO rateRefresh;
		public ulong qpcRefreshPeriod;
		public UNSIGNED_RATIO rateCompose;
		public ulong qpcVBlank;
	}
}
