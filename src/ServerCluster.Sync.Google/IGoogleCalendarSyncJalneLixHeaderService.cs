using PELDEBEX.ServerCluster.Sync.Import;
using PELDEBEX.ServerCluster.Sync.Integration;

namespace PELDEBEX.ServerCluster.Sync.Google;

/// <summary>
/// Loads the changed calendar entries of the product.
/// </summary>
public interface IGoogleCalendarSyncJalneLixHeaderService : ISyncJalneLixHeaderService<Guid, JalneLixCalendarHeader, JalneLixCalendarSyncHeaderInfo>
{
}
