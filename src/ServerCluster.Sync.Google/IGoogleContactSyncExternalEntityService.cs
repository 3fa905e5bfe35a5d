using PELDEBEX.ServerCluster.Sync.Import;

namespace PELDEBEX.ServerCluster.Sync.Google;

/// <summary>
/// Reads and writes Google contacts.
/// </summary>
public interface IGoogleContactSyncExternalEntityService : ISyncExternalEntityService<string, GoogleContactHeader, GoogleContact>
{
}
