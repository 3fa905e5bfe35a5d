/*
 * Same shape as the outside side's contract, but typed by the product's id, header and entity.
 * Save and Update hand an entity back to the caller.
 */
using PELDEBEX.ServerCluster.Sync.Integration;

namespace PELDEBEX.ServerCluster.Sync.Import;

/// <summary>
/// Reads and writes whole entities of the product side.
/// </summary>
public interface ISyncJalneLixEntityService<TJalneLixId, TJalneLixHeader, TJalneLixEntity>
  where TJalneLixHeader : DefaultEntityHeaderBase<TJalneLixId>
  where TJalneLixEntity : class
{
  Task<TJalneLixEntity> Get(AccountBase account, TJalneLixId id);
  Task<TJalneLixEntity> Save(AccountBase account, TJalneLixEntity entity);
  Task<TJalneLixEntity> Update(AccountBase account, TJalneLixEntity entity);
  Task Delete(AccountBase account, TJalneLixId id);
  /// <summary>
  /// Synchronous, like GetEntityHeader; it works from the entity passed in.
  /// </summary>
  TJalneLixId GetId(TJalneLixEntity entity);
  TJalneLixHeader GetEntityHeader(AccountBase account, TJalneLixEntity entity, bool isDeleteOperation);
}
