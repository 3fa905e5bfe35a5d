#nullable disable
namespace PELDEBEX.ServerCluster.Sync.Import;

/// <summary>
/// The sync states of one pass, indexed by each side's id and shared by the header, entity and
/// engine services of that pass.
/// </summary>
public interface ISyncEngineEntityStateService<TJalneLixId, TExternalId, TSyncEntityState, TSyncInfo>
  where TSyncEntityState : class
{
  Task Init(AccountBase account, TSyncInfo syncInfo);
  TSyncEntityState CreateNewSyncEntityState();
  TSyncEntityState GetByJalneLixId(TJalneLixId jalneLixId);
  TSyncEntityState GetByExternalId(TExternalId externalId);
  IReadOnlyCollection<TSyncEntityState> GetAll();
  Task Save(TSyncEntityState syncEntityState);
  Task DeleteByRealId(Guid realId);
}
