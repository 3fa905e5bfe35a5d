using PELDEBEX.ServerCluster.Object.Interface;

namespace PELDEBEX.ServerCluster.Sync.Google;

/// <summary>
/// The stored sync states of the contacts.
/// </summary>
public interface IGoogleContactSyncEntityStateDao : IObjectDao<GoogleContactSyncEntityState>
{
}
