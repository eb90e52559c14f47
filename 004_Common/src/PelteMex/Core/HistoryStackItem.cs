using System;

namespace PelteMex.Core
{
	/// <summary>
	/// A collection of undo and redo operatoins.
	/// </summary>
	public class HistoryStackItem : IDisposable
	{
		/// <summary>Human readable name for debugging purposes.</summary>
		public string				Name;

		/// <summary>Default constructor.</summary>
		public HistoryStackItem()
		{
		}

		/// <summary>Constructor that sets Name to the passed-in value</summary>
		public HistoryStackItem(string name) : this()
		{
			// Name is only for identifying entries and has no effect on Restore.
			Name = name;
		}

		/// <summary>Apply undo and redo operations</summary>
		public virtual void Restore()
		{
		}

		/// <summary>Delete items within the undo and redo collections</summary>
		public virtual void Dispose()
		{
		}
	}
}
