using PELDEBEX.ServerCluster.Sync.Import;

namespace PELDEBEX.ServerCluster.Sync.Google;

/// <summary>
/// Loads the changed Google contacts.
/// </summary>
public interface IGoogleContactSyncExternalHeaderService : ISyncExternalHeaderService<string, GoogleContactHeader, GoogleContactSyncHeaderInfo>
{
}
