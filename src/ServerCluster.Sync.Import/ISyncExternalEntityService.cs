/*
 * Contract for the outside side's entities. Each call is scoped by account, Save and Update return
 * an entity, and ids and headers are taken from an entity synchronously.
 */
using PELDEBEX.ServerCluster.Sync.Integration;

namespace PELDEBEX.ServerCluster.Sync.Import;

/// <summary>
/// Reads and writes whole entities of the outside system.
/// </summary>
public interface ISyncExternalEntityService<TExternalId, TExternalHeader, TExternalEntity>
  where TExternalHeader : DefaultEntityHeaderBase<TExternalId>
  where TExternalEntity : class
{
  Task<TExternalEntity> Get(AccountBase account, TExternalId id);
  Task<TExternalEntity> Save(AccountBase account, TExternalEntity entity);
  Task<TExternalEntity> Update(AccountBase account, TExternalEntity entity);
  Task Delete(AccountBase account, TExternalId id);
  TExternalId GetId(TExternalEntity entity);
  /// <summary>
  /// Synchronous, unlike the reads and writes above; it works from the entity passed in.
  /// </summary>
  TExternalHeader GetEntityHeader(AccountBase account, TExternalEntity entity, bool isDeleteOperation);
}
