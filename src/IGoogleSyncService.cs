/*
 * Declares a sync service whose only two members are Start and Stop.
 */
namespace PELDEBEX.ServerCluster.Sync.Google
{
    public interface IGoogleSyncService
    {
        void Start();

        void Stop();
    }
}
