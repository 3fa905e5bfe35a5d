using PELDEBEX.ServerCluster.Sync.Import;
using PELDEBEX.ServerCluster.Sync.Integration;

namespace PELDEBEX.ServerCluster.Sync.Google;

/// <summary>
/// Converts calendar entries between the product and Google.
/// </summary>
public interface IGoogleCalendarSyncEngineConvertService : ISyncEngineConvertService<JalneLixCalendar, GoogleEvent>
{
}
