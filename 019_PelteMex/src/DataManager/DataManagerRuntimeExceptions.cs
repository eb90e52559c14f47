using System;

namespace DataManager
{
	/// <summary>Generic 'file read failed' exception thrown by DataManager when a
	/// required file read fails (corrupted, locked, transient I/O).</summary>
	public class FileReadException : Exception
	{
		/// <summary>
		/// innerException is optional so callers can wrap the underlying I/O failure or raise this
		/// alone.
		/// </summary>
		public FileReadException(string message, Exception innerException = null)
			: base(message, innerException)
		{
		}
	}

	/// <summary>Generic 'file write failed' exception thrown by DataManager when a
	/// required file write fails (disk full, permissions, transient I/O).</summary>
	public class FileWriteException : Exception
	{
		/// <summary>
		/// innerException is optional so callers can wrap the underlying I/O failure or raise this
		/// alone.
		/// </summary>
		public FileWriteException(string message, Exception innerException = null)
			: base(message, innerException)
		{
		}
	}
}
