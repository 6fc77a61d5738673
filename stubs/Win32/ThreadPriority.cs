// Stand-in for the Windows API's thread priority levels, with Windows' values.
namespace Ixrodor.Win32
{
	/// <summary>
	/// Thread priority levels for Kernel32.SetThreadPriority.
	/// </summary>
	public enum ThreadPriority
	{
		TimeCritical = 15,
	}
}
