using System.Threading;

namespace Ixrodor.Overlay
{
	/// <summary>
	/// Creates the threads and wait handles that the animator and the tracker run on.
	/// </summary>
	public static class Chronos
	{
		/// <summary>
		/// Returns an auto-reset event in the given state.
		/// </summary>
		public static EventWaitHandle CreateAutoResetEvent(bool initialState)
		{
			return new AutoResetEvent(initialState);
		}

		/// <summary>
		/// Returns a new thread that runs start; the caller starts it.
		/// </summary>
		public static Thread CreateThread(ThreadStart start)
		{
			return new Thread(start);
		}

		/// <summary>
		/// Blocks the calling thread for the given number of milliseconds.
		/// </summary>
		public static void Sleep(int milliseconds)
		{
			Thread.Sleep(milliseconds);
		}
	}
}
