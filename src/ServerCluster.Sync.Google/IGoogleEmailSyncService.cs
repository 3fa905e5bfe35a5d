using PELDEBEX.ServerCluster.Sync.Import;

namespace PELDEBEX.ServerCluster.Sync.Google;

/// <summary>
/// Syncs the account's mail with Google.
/// </summary>
public interface IGoogleEmailSyncService : ISyncService
{
}
