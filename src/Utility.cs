using System;

namespace Ixrodor.Overlay
{
	/// <summary>
	/// Small helpers shared by the library's classes.
	/// </summary>
	public static class Utility
	{
		/// <summary>
		/// Disposes the object unless it is null.
		/// </summary>
		public static void DisposeIfNotNull(IDisposable disposable)
		{
			if (disposable != null)
				disposable.Dispose();
		}
	}
}
