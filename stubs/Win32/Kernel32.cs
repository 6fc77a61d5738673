// Stand-in for the Windows API's kernel32 (the performance counter, thread priority and
// execution state), which these machines lack: the counter is System.Diagnostics.Stopwatch.
using System;
using System.Diagnostics;

namespace Ixrodor.Win32
{
	/// <summary>
	/// The performance counter on Stopwatch; thread priority and execution state as bookkeeping.
	/// </summary>
	public static class Kernel32
	{
		private static ExecutionState executionState = ExecutionState.Continuous;

		/// <summary>
		/// Counter ticks per second.
		/// </summary>
		public static long PerformanceFrequency
		{
			get { return Stopwatch.Frequency; }
		}

		/// <summary>
		/// The counter's current value in ticks.
		/// </summary>
		public static long QueryPerformanceCounter()
		{
			return Stopwatch.GetTimestamp();
		}

		public static bool QueryPerformanceCounter(out long count)
		{
			count = Stopwatch.GetTimestamp();
			return true;
		}

		/// <summary>
		/// The pseudo handle of the calling thread, as Windows gives it.
		/// </summary>
		public static IntPtr GetCurrentThread()
		{
			return new IntPtr(-2);
		}

		/// <summary>
		/// Thread priorities are not set here; it reports success.
		/// </summary>
		public static bool SetThreadPriority(IntPtr thread, ThreadPriority priority)
		{
			return true;
		}

		/// <summary>
		/// Keeps the new state and returns the one before.
		/// </summary>
		public static ExecutionState SetThreadExecutionState(ExecutionState state)
		{
			ExecutionState previous = executionState;
			executionState = state;
			return previous;
		}
	}
}
