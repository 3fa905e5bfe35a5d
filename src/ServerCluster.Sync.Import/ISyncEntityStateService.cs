#nullable disable
namespace PELDEBEX.ServerCluster.Sync.Import;

/// <summary>
/// The stored sync states of one account.
/// </summary>
public interface ISyncEntityStateService<TSyncEntityState> where TSyncEntityState : class
{
  IList<TSyncEntityState> LoadAll(AccountBase account);

  /// <summary>
  /// Stores a new state (giving it a RealId) or replaces the stored one.
  /// </summary>
  TSyncEntityState SaveOrUpdate(AccountBase account, TSyncEntityState syncEntityState);

  void DeleteByRealId(AccountBase account, Guid realId);
}
