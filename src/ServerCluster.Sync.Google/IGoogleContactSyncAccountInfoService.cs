using PELDEBEX.ServerCluster.Sync.Import;

namespace PELDEBEX.ServerCluster.Sync.Google;

/// <summary>
/// The account's switches for its contacts.
/// </summary>
public interface IGoogleContactSyncAccountInfoService : ISyncAccountInfoService
{
}
