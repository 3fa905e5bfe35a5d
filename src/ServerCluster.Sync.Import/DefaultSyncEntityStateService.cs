/*
 * Stores sync states through an object DAO. Inserts are not filtered. Loads use the account's
 * common clause alone, while updates and deletes join it with a RealId match. SaveOrUpdate picks
 * insert or update by whether RealId is still empty, so one call handles both new and known
 * states.
 */
using System.Linq.Expressions;
using PELDEBEX.ServerCluster.Object.Interface;
using PELDEBEX.ServerCluster.Sync.Integration;

#nullable disable
namespace PELDEBEX.ServerCluster.Sync.Import;

/// <summary>
/// Sync states kept in an object table; every query is limited by the account's common where clause.
/// </summary>
public abstract class DefaultSyncEntityStateService<TJalneLixId, TJalneLixHeader, TExternalId, TExternalHeader, TSyncEntityState>
  : ISyncEntityStateService<TSyncEntityState>
  where TJalneLixHeader : DefaultEntityHeaderBase<TJalneLixId>
  where TExternalHeader : DefaultEntityHeaderBase<TExternalId>
  where TSyncEntityState : DefaultSyncEntityState<TJalneLixId, TJalneLixHeader, TExternalId, TExternalHeader>
{
  protected readonly IObjectDao<TSyncEntityState> m_objectDao;

  protected DefaultSyncEntityStateService(IObjectDao<TSyncEntityState> objectDao)
  {
    m_objectDao = objectDao;
  }

  protected abstract Expression<Func<TSyncEntityState, bool>> GetCommonWhereClause(AccountBase account);

  /// <summary>
  /// The states of the account that also match the given clause.
  /// </summary>
  private Expression<Func<TSyncEntityState, bool>> Where(AccountBase account, Expression<Func<TSyncEntityState, bool>> where)
  {
    var common = GetCommonWhereClause(account);
    // A new parameter, passed by Invoke into both lambdas, joins two expressions that each have
    // their own parameter without rewriting their bodies. AndAlso tests the account clause first.
    var parameter = Expression.Parameter(typeof(TSyncEntityState));
    return Expression.Lambda<Func<TSyncEntityState, bool>>(
      Expression.AndAlso(Expression.Invoke(common, parameter), Expression.Invoke(where, parameter)), parameter);
  }

  public IList<TSyncEntityState> LoadAll(AccountBase account)
  {
    return m_objectDao.Find(GetCommonWhereClause(account));
  }

  public TSyncEntityState SaveOrUpdate(AccountBase account, TSyncEntityState syncEntityState)
  {
    // An empty RealId marks a state that was never stored. It is given a new Guid before the
    // insert, so the caller's object holds that id afterwards.
    if (syncEntityState.RealId == Guid.Empty)
    {
      syncEntityState.RealId = Guid.NewGuid();
      m_objectDao.Insert(syncEntityState);
    }
    else
    {
      // Copied into a local so the expression captures a fixed Guid rather than reading the
      // property of the object being written.
      var realId = syncEntityState.RealId;
      m_objectDao.Update(syncEntityState, Where(account, e => e.RealId == realId));
    }
    return syncEntityState;
  }

  public void DeleteByRealId(AccountBase account, Guid realId)
  {
    m_objectDao.Delete(Where(account, e => e.RealId == realId));
  }
}
