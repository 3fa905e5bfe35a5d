using PELDEBEX.ServerCluster.Sync.Integration;

#nullable disable
namespace PELDEBEX.ServerCluster.Sync.Import;

/// <summary>
/// Finds what changed on both sides since the stored position, as sync states, and moves the
/// position on once the pass has succeeded.
/// </summary>
public interface ISyncEngineHeaderService<TJalneLixId, TExternalId, TSyncEntityState, TSyncInfo>
  where TSyncEntityState : class
{
  Task Init(AccountBase account, TSyncInfo syncInfo);
  Task<IList<TSyncEntityState>> LoadChangedSyncEntityStates(IExtendProgress<AsyncRequestProgress> progress, CancellationToken token);
  void CommitSyncHeaderInfos(TSyncInfo syncInfo);
}
