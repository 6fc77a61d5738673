// Stand-in for the Windows API's result codes: success, and the DWM's failure while
// composition is off.
namespace Ixrodor.Win32
{
	/// <summary>
	/// Result codes of the DwmApi calls.
	/// </summary>
	public enum HRESULT : uint
	{
		S_OK = 0,
		DWM_E_COMPOSITIONDISABLED = 0x80263001,
	}
}
