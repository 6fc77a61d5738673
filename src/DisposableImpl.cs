using System;
using System.Threading;

namespace Ixrodor.Overlay
{
	/// <summary>
	/// Base of the library's disposable classes. Dispose marks the object disposed, then runs
	/// DisposeImpl once, however often and from whichever threads it is called.
	/// </summary>
	public abstract class DisposableImpl : IDisposable
	{
		private int disposed;

		/// <summary>
		/// True once Dispose has been called; safe to read from any thread.
		/// </summary>
		public bool Disposed
		{
			get { return Volatile.Read(ref disposed) != 0; }
		}

		public void Dispose()
		{
			if (Interlocked.Exchange(ref disposed, 1) != 0)
				return;

			DisposeImpl();
		}

		/// <summary>
		/// Releases what the object holds; called once, after Disposed has become true.
		/// </summary>
		protected abstract void DisposeImpl();
	}
}
