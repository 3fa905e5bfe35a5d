using PELDEBEX.ServerCluster.Sync.Import;

namespace PELDEBEX.ServerCluster.Sync.Google;

/// <summary>
/// Reads and writes Google mail.
/// </summary>
public interface IGoogleEmailSyncExternalEntityService : ISyncExternalEntityService<string, GoogleEmailHeader, GoogleEmail>
{
}
