using PELDEBEX.ServerCluster.Sync.Import;

namespace PELDEBEX.ServerCluster.Sync.Google;

/// <summary>
/// Syncs the account's calendar entries with Google.
/// </summary>
public interface IGoogleCalendarSyncService : ISyncService
{
}
