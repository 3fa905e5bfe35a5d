using PELDEBEX.ServerCluster.Sync.Import;
using PELDEBEX.ServerCluster.Sync.Integration;

namespace PELDEBEX.ServerCluster.Sync.Google;

/// <summary>
/// Reads and writes the product's calendar entries.
/// </summary>
public interface IGoogleCalendarSyncJalneLixEntityService : ISyncJalneLixEntityService<Guid, JalneLixCalendarHeader, JalneLixCalendar>
{
}
