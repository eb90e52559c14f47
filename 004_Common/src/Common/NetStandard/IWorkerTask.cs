/*
 * Defines one synchronous unit of work that receives a cancellation token.
 */
using System.Threading;

namespace Common.NetStandard {
  public interface IWorkerTask {
    void DoTask(CancellationToken ct);
  }
}
