using PELDEBEX.ServerCluster.Sync.Import;

namespace PELDEBEX.ServerCluster.Sync.Google;

/// <summary>
/// Carries the changed calendar entries to the other side.
/// </summary>
public interface IGoogleCalendarSyncEngineEntityService : ISyncEngineEntityService<Guid, GoogleEventId, GoogleCalendarSyncEntityState, GoogleCalendarSyncInfo>
{
}
