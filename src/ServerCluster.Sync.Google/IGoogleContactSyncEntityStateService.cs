using PELDEBEX.ServerCluster.Sync.Import;

namespace PELDEBEX.ServerCluster.Sync.Google;

/// <summary>
/// The stored sync states of the contacts, per account.
/// </summary>
public interface IGoogleContactSyncEntityStateService : ISyncEntityStateService<GoogleContactSyncEntityState>
{
}
