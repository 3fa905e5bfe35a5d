using PELDEBEX.ServerCluster.Sync.Import;

namespace PELDEBEX.ServerCluster.Sync.Google;

/// <summary>
/// The sync states of one pass of the calendar entries.
/// </summary>
public interface IGoogleCalendarSyncEngineEntityStateService : ISyncEngineEntityStateService<Guid, GoogleEventId, GoogleCalendarSyncEntityState, GoogleCalendarSyncInfo>
{
}
