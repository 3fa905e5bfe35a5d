using PELDEBEX.ServerCluster.Sync.Import;

namespace PELDEBEX.ServerCluster.Sync.Google;

/// <summary>
/// Reads and writes Google calendar entries.
/// </summary>
public interface IGoogleCalendarSyncExternalEntityService : ISyncExternalEntityService<GoogleEventId, GoogleEventHeader, GoogleEvent>
{
}
