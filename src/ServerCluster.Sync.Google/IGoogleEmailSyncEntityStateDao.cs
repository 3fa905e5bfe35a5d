using PELDEBEX.ServerCluster.Object.Interface;

namespace PELDEBEX.ServerCluster.Sync.Google;

/// <summary>
/// The stored sync states of the mail.
/// </summary>
public interface IGoogleEmailSyncEntityStateDao : IObjectDao<GoogleEmailSyncEntityState>
{
}
