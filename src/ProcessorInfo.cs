using System;

namespace Ixrodor.Overlay
{
	/// <summary>
	/// Facts about the machine's processors.
	/// </summary>
	public static class ProcessorInfo
	{
		/// <summary>
		/// True when the machine has more than one processor.
		/// </summary>
		public static bool MulticoreAvailable
		{
			get { return Environment.ProcessorCount > 1; }
		}
	}
}
