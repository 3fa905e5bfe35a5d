/*
 * Base for converters between a JalneLix entity and an external entity. Init stores the account
 * for subclasses to read, and the entity service passes the existing target to a convert method on
 * updates but none on adds.
 */
#nullable disable
namespace PELDEBEX.ServerCluster.Sync.Import;

public abstract class DefaultSyncEngineConvertService<TJalneLixEntity, TExternalEntity>
  : ISyncEngineConvertService<TJalneLixEntity, TExternalEntity>
  where TJalneLixEntity : class
  where TExternalEntity : class
{
  protected AccountBase Account { get; private set; }

  public virtual Task Init(AccountBase account)
  {
    Account = account;
    return Task.CompletedTask;
  }

  public abstract Task<TJalneLixEntity> ConvertExternalToJalneLix(TExternalEntity externalEntity, TJalneLixEntity jalneLixEntity = null);
  public abstract Task<TExternalEntity> ConvertJalneLixToExternal(TJalneLixEntity jalneLixEntity, TExternalEntity externalEntity = null);
}
