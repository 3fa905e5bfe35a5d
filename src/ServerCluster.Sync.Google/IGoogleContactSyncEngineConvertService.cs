using PELDEBEX.ServerCluster.Sync.Import;
using PELDEBEX.ServerCluster.Sync.Integration;

namespace PELDEBEX.ServerCluster.Sync.Google;

/// <summary>
/// Converts contacts between the product and Google.
/// </summary>
public interface IGoogleContactSyncEngineConvertService : ISyncEngineConvertService<JalneLixContact, GoogleContact>
{
}
