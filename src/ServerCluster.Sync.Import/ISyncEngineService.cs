using PELDEBEX.ServerCluster.Sync.Integration;

namespace PELDEBEX.ServerCluster.Sync.Import;

/// <summary>
/// One sync pass of an account: returns the sync info with the new position, which moves on only
/// when the whole pass succeeds.
/// </summary>
public interface ISyncEngineService<TSyncInfo>
{
  Task<TSyncInfo> Sync(AccountBase account, TSyncInfo syncInfo, IExtendProgress<AsyncRequestProgress> progress, CancellationToken token);
}
