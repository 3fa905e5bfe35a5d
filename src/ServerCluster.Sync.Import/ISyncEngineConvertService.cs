#nullable disable
namespace PELDEBEX.ServerCluster.Sync.Import;

/// <summary>
/// Converts an entity of one side into the other's; a given target entity is merged into, none
/// means a new one.
/// </summary>
public interface ISyncEngineConvertService<TJalneLixEntity, TExternalEntity>
  where TJalneLixEntity : class
  where TExternalEntity : class
{
  Task Init(AccountBase account);
  Task<TJalneLixEntity> ConvertExternalToJalneLix(TExternalEntity externalEntity, TJalneLixEntity jalneLixEntity = null);
  Task<TExternalEntity> ConvertJalneLixToExternal(TJalneLixEntity jalneLixEntity, TExternalEntity externalEntity = null);
}
