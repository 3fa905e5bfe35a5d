using PELDEBEX.ServerCluster.Sync.Import;

namespace PELDEBEX.ServerCluster.Sync.Google;

/// <summary>
/// Finds the changed mail of one pass.
/// </summary>
public interface IGoogleEmailSyncEngineHeaderService : ISyncEngineHeaderService<Guid, string, GoogleEmailSyncEntityState, GoogleEmailSyncInfo>
{
}
