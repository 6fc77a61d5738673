/*
 * Takes frame timing from desktop composition: Sync blocks in DwmFlush and then re-reads the
 * timing, setting the next vblank at or after now and the redraw interval.
 */
using System;
using System.Runtime.InteropServices;
using Ixrodor.Win32;
using Ixrodor.Win32.Dwm;

namespace Ixrodor.Overlay.Synchronization
{
	public class DwmSync : Synchronizer
	{
		private static readonly int SizeOfTimingInfo = Marshal.SizeOf(typeof(DWM_TIMING_INFO));

		public static bool Available
		{
			get
			{
				DWM_TIMING_INFO timingInfo = new DWM_TIMING_INFO();
				timingInfo.cbSize = SizeOfTimingInfo;
				return DwmApi.DwmGetCompositionTimingInfo_NoThrow(IntPtr.Zero, ref timingInfo) == HRESULT.S_OK;
			}
		}

		private DWM_TIMING_INFO timingInfo;

		public DwmSync()
		{
			this.timingInfo.cbSize = SizeOfTimingInfo;
			UpdateTimingInfo();
		}

		public override void CancelWait()
		{
		}
		public override void SkipNextFrame()
		{
			NextCompositionTime += (long)timingInfo.qpcRefreshPeriod;
		}
		public override void SkipFrames(long earliestTime)
		{
			var frames = (earliestTime - NextCompositionTime) / (long)timingInfo.qpcRefreshPeriod;
			NextCompositionTime += (frames + 1) * (long)timingInfo.qpcRefreshPeriod;
		}

		public override bool Sync()
		{
			if (DwmApi.DwmFlush_NoThrow() != HRESULT.S_OK)
				return false;

			return UpdateTimingInfo();
		}

		private bool UpdateTimingInfo()
		{
			if (DwmApi.DwmGetCompositionTimingInfo_NoThrow(IntPtr.Zero, ref timingInfo) != HRESULT.S_OK)
				return false;

			long now = Kernel32.QueryPerformanceCounter();
			long intervalPerRefresh = (long)timingInfo.qpcRefreshPeriod;
			// The refresh period is scaled by refresh rate over compose rate: 166666 ticks at 60
			// Hz refresh and 30 Hz compose gives 333332.
			long intervalPerRedraw = intervalPerRefresh * timingInfo.rateCompose.uiDenominator * timingInfo.rateRefresh.uiNumerator
				/ timingInfo.rateCompose.uiNumerator / timingInfo.rateRefresh.uiDenominator;
			
			// Projecting 256 periods ahead keeps far minus now positive, so the truncating
			// division rounds toward the later vblank.
			long farVBlankTime = (long)timingInfo.qpcVBlank + (intervalPerRefresh << 8); // estimated
			
			// calculate estimated refreshing frames.
			long frames = (farVBlankTime - now) / intervalPerRefresh;
			// With vblank 1000, period 100 and now 1250: far is 26600, frames is 253 and next is
			// 1300.
			NextCompositionTime   = farVBlankTime - intervalPerRefresh * frames;
			CurrentFrameInterval  = intervalPerRedraw;

			return true;
		}
	}
}
