/*
 * No-op overridable base for handlers of event XML, using the standard dispose pattern with an
 * empty Dispose(bool).
 */
using System;

namespace PelteMex.AppManager
{
	public class IPerfEventHandler : IDisposable
	{
		public virtual void HandleEvent(string eventXml)
		{
		}

		~IPerfEventHandler()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
		}
	}
}
