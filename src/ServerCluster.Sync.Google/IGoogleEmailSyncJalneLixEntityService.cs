using PELDEBEX.ServerCluster.Sync.Import;
using PELDEBEX.ServerCluster.Sync.Integration;

namespace PELDEBEX.ServerCluster.Sync.Google;

/// <summary>
/// Reads and writes the product's mail.
/// </summary>
public interface IGoogleEmailSyncJalneLixEntityService : ISyncJalneLixEntityService<Guid, JalneLixEmailHeader, JalneLixEmail>
{
}
