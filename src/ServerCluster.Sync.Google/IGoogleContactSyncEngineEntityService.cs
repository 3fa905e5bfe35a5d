using PELDEBEX.ServerCluster.Sync.Import;

namespace PELDEBEX.ServerCluster.Sync.Google;

/// <summary>
/// Carries the changed contacts to the other side.
/// </summary>
public interface IGoogleContactSyncEngineEntityService : ISyncEngineEntityService<Guid, string, GoogleContactSyncEntityState, GoogleContactSyncInfo>
{
}
