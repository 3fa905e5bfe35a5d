using PELDEBEX.ServerCluster.Sync.Import;
using PELDEBEX.ServerCluster.Sync.Integration;

namespace PELDEBEX.ServerCluster.Sync.Google;

/// <summary>
/// Loads the changed contacts of the product.
/// </summary>
public interface IGoogleContactSyncJalneLixHeaderService : ISyncJalneLixHeaderService<Guid, JalneLixContactHeader, JalneLixContactSyncHeaderInfo>
{
}
