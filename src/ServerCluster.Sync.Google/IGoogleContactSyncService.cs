using PELDEBEX.ServerCluster.Sync.Import;

namespace PELDEBEX.ServerCluster.Sync.Google;

/// <summary>
/// Syncs the account's contacts with Google.
/// </summary>
public interface IGoogleContactSyncService : ISyncService
{
}
