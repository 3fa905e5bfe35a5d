using PELDEBEX.ServerCluster.Sync.Import;

namespace PELDEBEX.ServerCluster.Sync.Google;

/// <summary>
/// The account's switches for its mail.
/// </summary>
public interface IGoogleEmailSyncAccountInfoService : ISyncAccountInfoService
{
}
