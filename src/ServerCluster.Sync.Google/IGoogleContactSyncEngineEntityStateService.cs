using PELDEBEX.ServerCluster.Sync.Import;

namespace PELDEBEX.ServerCluster.Sync.Google;

/// <summary>
/// The sync states of one pass of the contacts.
/// </summary>
public interface IGoogleContactSyncEngineEntityStateService : ISyncEngineEntityStateService<Guid, string, GoogleContactSyncEntityState, GoogleContactSyncInfo>
{
}
