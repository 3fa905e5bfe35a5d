using PELDEBEX.ServerCluster.Sync.Import;

namespace PELDEBEX.ServerCluster.Sync.Google;

/// <summary>
/// Builds the sync engine of the contacts.
/// </summary>
public interface IGoogleContactSyncEngineServiceFactory : ISyncEngineServiceFactory<GoogleContactSyncInfo>
{
}
