using PELDEBEX.ServerCluster.Sync.Import;

namespace PELDEBEX.ServerCluster.Sync.Google;

/// <summary>
/// The sync states of one pass of the mail.
/// </summary>
public interface IGoogleEmailSyncEngineEntityStateService : ISyncEngineEntityStateService<Guid, string, GoogleEmailSyncEntityState, GoogleEmailSyncInfo>
{
}
