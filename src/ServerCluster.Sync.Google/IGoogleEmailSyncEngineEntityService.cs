using PELDEBEX.ServerCluster.Sync.Import;

namespace PELDEBEX.ServerCluster.Sync.Google;

/// <summary>
/// Carries the changed mail to the other side.
/// </summary>
public interface IGoogleEmailSyncEngineEntityService : ISyncEngineEntityService<Guid, string, GoogleEmailSyncEntityState, GoogleEmailSyncInfo>
{
}
