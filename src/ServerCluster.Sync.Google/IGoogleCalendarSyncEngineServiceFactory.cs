using PELDEBEX.ServerCluster.Sync.Import;

namespace PELDEBEX.ServerCluster.Sync.Google;

/// <summary>
/// Builds the sync engine of the calendar entries.
/// </summary>
public interface IGoogleCalendarSyncEngineServiceFactory : ISyncEngineServiceFactory<GoogleCalendarSyncInfo>
{
}
