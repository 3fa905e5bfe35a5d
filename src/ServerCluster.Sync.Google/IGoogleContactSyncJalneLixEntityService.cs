using PELDEBEX.ServerCluster.Sync.Import;
using PELDEBEX.ServerCluster.Sync.Integration;

namespace PELDEBEX.ServerCluster.Sync.Google;

/// <summary>
/// Reads and writes the product's contacts.
/// </summary>
public interface IGoogleContactSyncJalneLixEntityService : ISyncJalneLixEntityService<Guid, JalneLixContactHeader, JalneLixContact>
{
}
