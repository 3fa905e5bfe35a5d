using PELDEBEX.ServerCluster.Sync.Integration;

#nullable disable
namespace PELDEBEX.ServerCluster.Sync.Import;

/// <summary>
/// Carries the change that one sync state holds to the other side.
/// </summary>
public interface ISyncEngineEntityService<TJalneLixId, TExternalId, TSyncEntityState, TSyncInfo>
  where TSyncEntityState : class
{
  Task Init(AccountBase account, TSyncInfo syncInfo);
  Task SyncEntity(TSyncEntityState syncEntityState, IExtendProgress<AsyncRequestProgress> progress, CancellationToken token);
}
