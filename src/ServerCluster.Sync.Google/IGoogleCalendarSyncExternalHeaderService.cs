using PELDEBEX.ServerCluster.Sync.Import;

namespace PELDEBEX.ServerCluster.Sync.Google;

/// <summary>
/// Loads the changed Google calendar entries.
/// </summary>
public interface IGoogleCalendarSyncExternalHeaderService : ISyncExternalHeaderService<GoogleEventId, GoogleEventHeader, GoogleCalendarSyncHeaderInfo>
{
}
