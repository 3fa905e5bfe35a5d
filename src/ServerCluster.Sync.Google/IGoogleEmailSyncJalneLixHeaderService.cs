using PELDEBEX.ServerCluster.Sync.Import;
using PELDEBEX.ServerCluster.Sync.Integration;

namespace PELDEBEX.ServerCluster.Sync.Google;

/// <summary>
/// Loads the changed mail of the product.
/// </summary>
public interface IGoogleEmailSyncJalneLixHeaderService : ISyncJalneLixHeaderService<Guid, JalneLixEmailHeader, JalneLixEmailSyncHeaderInfo>
{
}
