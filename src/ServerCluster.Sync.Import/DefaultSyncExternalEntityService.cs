/*
 * Abstract base for reading and writing the outside side's entities. Every operation is left to
 * subclasses, and the base only holds the protected clock passed to its constructor for them to
 * use.
 */
using PELDEBEX.ServerCluster.Sync.Integration;
using PELDEBEX.Utils.Common;

namespace PELDEBEX.ServerCluster.Sync.Import;

public abstract class DefaultSyncExternalEntityService<TExternalId, TExternalHeader, TExternalEntity>
  : ISyncExternalEntityService<TExternalId, TExternalHeader, TExternalEntity>
  where TExternalHeader : DefaultEntityHeaderBase<TExternalId>
  where TExternalEntity : class
{
  protected readonly IDateTime m_dateTime;

  protected DefaultSyncExternalEntityService(IDateTime dateTime)
  {
    m_dateTime = dateTime;
  }

  public abstract Task<TExternalEntity> Get(AccountBase account, TExternalId id);
  public abstract Task<TExternalEntity> Save(AccountBase account, TExternalEntity entity);
  public abstract Task<TExternalEntity> Update(AccountBase account, TExternalEntity entity);
  public abstract Task Delete(AccountBase account, TExternalId id);
  public abstract TExternalId GetId(TExternalEntity entity);
  /// <summary>
  /// The flag tells the implementation whether the header is being built for a delete.
  /// </summary>
  public abstract TExternalHeader GetEntityHeader(AccountBase account, TExternalEntity entity, bool isDeleteOperation);
}
