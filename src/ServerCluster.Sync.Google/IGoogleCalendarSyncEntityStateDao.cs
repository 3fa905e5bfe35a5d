using PELDEBEX.ServerCluster.Object.Interface;

namespace PELDEBEX.ServerCluster.Sync.Google;

/// <summary>
/// The stored sync states of the calendar entries.
/// </summary>
public interface IGoogleCalendarSyncEntityStateDao : IObjectDao<GoogleCalendarSyncEntityState>
{
}
