using PELDEBEX.ServerCluster.Sync.Import;

namespace PELDEBEX.ServerCluster.Sync.Google;

/// <summary>
/// Loads the changed Google mail.
/// </summary>
public interface IGoogleEmailSyncExternalHeaderService : ISyncExternalHeaderService<string, GoogleEmailHeader, GoogleEmailSyncHeaderInfo>
{
}
