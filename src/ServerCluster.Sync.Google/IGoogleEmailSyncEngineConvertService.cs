using PELDEBEX.ServerCluster.Sync.Import;
using PELDEBEX.ServerCluster.Sync.Integration;

namespace PELDEBEX.ServerCluster.Sync.Google;

/// <summary>
/// Converts mail between the product and Google.
/// </summary>
public interface IGoogleEmailSyncEngineConvertService : ISyncEngineConvertService<JalneLixEmail, GoogleEmail>
{
}
