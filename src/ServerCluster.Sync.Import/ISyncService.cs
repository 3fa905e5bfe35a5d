using PELDEBEX.ServerCluster.Sync.Integration;

namespace PELDEBEX.ServerCluster.Sync.Import;

/// <summary>
/// Syncs one kind of entity of an account.
/// </summary>
public interface ISyncService
{
  Task Sync(AccountBase account, IExtendProgress<AsyncRequestProgress> progress, CancellationToken token);
}
