using PELDEBEX.ServerCluster.Sync.Import;

namespace PELDEBEX.ServerCluster.Sync.Google;

/// <summary>
/// One Google account's sync service, running its components.
/// </summary>
public interface IGoogleAccountSyncService : IDefaultAccountSyncService
{
}
