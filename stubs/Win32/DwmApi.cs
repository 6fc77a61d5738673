// Stand-in for the Windows API's dwmapi (the desktop compositor), which these machines lack:
// a simulated compositor that refreshes at 60 Hz on Kernel32's counter. Setting the environment
// variable IXRODOR_DWM_COMPOSITION to 0 turns composition off, as on a desktop without it.
using System;
using System.Threading;
using Ixrodor.Win32.Dwm;

namespace Ixrodor.Win32
{
	/// <summary>
	/// A simulated 60 Hz compositor on the performance counter.
	/// </summary>
	public static class DwmApi
	{
		private const uint RefreshRate = 60;

		/// <summary>
		/// True: the compositor's API is there.
		/// </summary>
		public static bool Available
		{
			get { return true; }
		}

		/// <summary>
		/// True unless IXRODOR_DWM_COMPOSITION is set to 0.
		/// </summary>
		public static bool IsCompositionEnabled()
		{
			return Environment.GetEnvironmentVariable("IXRODOR_DWM_COMPOSITION") != "0";
		}

		/// <summary>
		/// Accepts; this compositor schedules no threads.
		/// </summary>
		public static HRESULT DwmEnableMMCSS_NoThrow(bool enable)
		{
			return HRESULT.S_OK;
		}

		/// <summary>
		/// Fills the refresh period, the latest vblank at or before now and the rates, or fails
		/// while composition is off.
		/// </summary>
		public static HRESULT DwmGetCompositionTimingInfo_NoThrow(IntPtr hwnd, ref DWM_TIMING_INFO timingInfo)
		{
			if (!IsCompositionEnabled())
				return HRESULT.DWM_E_COMPOSITIONDISABLED;

			long period = RefreshPeriod();
			timingInfo.qpcRefreshPeriod = (ulong)period;
			timingInfo.qpcVBlank = (ulong)LatestVBlank(period);
			timingInfo.rateRefresh.uiNumerator = RefreshRate;
			timingInfo.rateRefresh.uiDenominator = 1;
			timingInfo.rateCompose.uiNumerator = RefreshRate;
			timingInfo.rateCompose.uiDenominator = 1;
			return HRESULT.S_OK;
		}

		/// <summary>
		/// Returns at the next vblank, or fails at once while composition is off.
		/// </summary>
		public static HRESULT DwmFlush_NoThrow()
		{
			if (!IsCompositionEnabled())
				return HRESULT.DWM_E_COMPOSITIONDISABLED;

			long period = RefreshPeriod();
			long next = LatestVBlank(period) + period;
			while (Kernel32.QueryPerformanceCounter() < next)
				Thread.Sleep(1);
			return HRESULT.S_OK;
		}

		private static long RefreshPeriod()
		{
			return Kernel32.PerformanceFrequency / RefreshRate;
		}

		/// <summary>
		/// The latest vblank at or before now: vblanks fall on whole periods of the counter.
		/// </summary>
		private static long LatestVBlank(long period)
		{
			long now = Kernel32.QueryPerformanceCounter();
			return now - now % period;
		}
	}
}
