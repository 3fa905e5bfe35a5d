/*
 * Abstract base for the product side's entities. It has the same members as the outside side's
 * base but holds no clock, and every member is left to subclasses.
 */
using PELDEBEX.ServerCluster.Sync.Integration;

namespace PELDEBEX.ServerCluster.Sync.Import;

public abstract class DefaultSyncJalneLixEntityService<TJalneLixId, TJalneLixHeader, TJalneLixEntity>
  : ISyncJalneLixEntityService<TJalneLixId, TJalneLixHeader, TJalneLixEntity>
  where TJalneLixHeader : DefaultEntityHeaderBase<TJalneLixId>
  where TJalneLixEntity : class
{
  public abstract Task<TJalneLixEntity> Get(AccountBase account, TJalneLixId id);
  public abstract Task<TJalneLixEntity> Save(AccountBase account, TJalneLixEntity entity);
  public abstract Task<TJalneLixEntity> Update(AccountBase account, TJalneLixEntity entity);
  public abstract Task Delete(AccountBase account, TJalneLixId id);
  public abstract TJalneLixId GetId(TJalneLixEntity entity);
  /// <summary>
  /// The flag says whether the header is wanted for a delete.
  /// </summary>
  public abstract TJalneLixHeader GetEntityHeader(AccountBase account, TJalneLixEntity entity, bool isDeleteOperation);
}
