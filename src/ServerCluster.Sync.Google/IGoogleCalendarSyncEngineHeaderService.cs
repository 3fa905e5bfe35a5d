using PELDEBEX.ServerCluster.Sync.Import;

namespace PELDEBEX.ServerCluster.Sync.Google;

/// <summary>
/// Finds the changed calendar entries of one pass.
/// </summary>
public interface IGoogleCalendarSyncEngineHeaderService : ISyncEngineHeaderService<Guid, GoogleEventId, GoogleCalendarSyncEntityState, GoogleCalendarSyncInfo>
{
}
