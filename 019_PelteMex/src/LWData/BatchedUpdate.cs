using System;

namespace PelteMex.LWData
{
	// Disposable wrapper that runs the supplied action when disposed, so a
	// BeginUpdate / EndUpdate pair can be framed with a using statement and the
	// end step still runs when an exception is thrown in between.
	public readonly struct BatchedUpdate : IDisposable
	{
		private readonly Action _onDispose;
		internal BatchedUpdate( Action onDispose ) { _onDispose = onDispose; }
		/// <summary>
		/// Default(BatchedUpdate) has no action, so disposing it throws a NullReferenceException.
		/// </summary>
		public void Dispose() => _onDispose();
	}
}
