/*
 * Initializes async, takes sync requests tagged with a reason, and disposes asynchronously.
 */
using System;
using System.Threading.Tasks;

namespace PelteMex.Rubicon.FileSync.Service;

public interface ISyncEngine : IAsyncDisposable
{
	Task Initialize();
	void RequestSync(string reason);
}
