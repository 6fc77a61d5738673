// Stand-in for the Windows API's execution state flags, with Windows' values.
using System;

namespace Ixrodor.Win32
{
	/// <summary>
	/// Flags for Kernel32.SetThreadExecutionState.
	/// </summary>
	[Flags]
	public enum ExecutionState : uint
	{
		DisplayRequired = 0x00000002,
		Continuous = 0x80000000,
	}
}
