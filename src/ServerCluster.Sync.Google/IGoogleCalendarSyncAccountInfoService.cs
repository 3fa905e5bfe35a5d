using PELDEBEX.ServerCluster.Sync.Import;

namespace PELDEBEX.ServerCluster.Sync.Google;

/// <summary>
/// The account's switches for its calendar entries.
/// </summary>
public interface IGoogleCalendarSyncAccountInfoService : ISyncAccountInfoService
{
}
