using PELDEBEX.ServerCluster.Sync.Import;

namespace PELDEBEX.ServerCluster.Sync.Google;

/// <summary>
/// Finds the changed contacts of one pass.
/// </summary>
public interface IGoogleContactSyncEngineHeaderService : ISyncEngineHeaderService<Guid, string, GoogleContactSyncEntityState, GoogleContactSyncInfo>
{
}
