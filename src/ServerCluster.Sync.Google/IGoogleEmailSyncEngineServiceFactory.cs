using PELDEBEX.ServerCluster.Sync.Import;

namespace PELDEBEX.ServerCluster.Sync.Google;

/// <summary>
/// Builds the sync engine of the mail.
/// </summary>
public interface IGoogleEmailSyncEngineServiceFactory : ISyncEngineServiceFactory<GoogleEmailSyncInfo>
{
}
