/*
 * Produces a content diagnostics snapshot asynchronously; the token defaults to none.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Common.NetStandard.Resources {
  public interface IContentDiagnosticsProvider {
    Task<ContentDiagnosticsSnapshot> GetSnapshotAsync(CancellationToken cancellationToken = default);
  }
}
