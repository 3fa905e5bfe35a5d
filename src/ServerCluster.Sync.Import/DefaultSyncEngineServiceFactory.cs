/*
 * Leaves engine construction entirely to subclasses through the abstract Create.
 */
namespace PELDEBEX.ServerCluster.Sync.Import;

public abstract class DefaultSyncEngineServiceFactory<TSyncInfo> : ISyncEngineServiceFactory<TSyncInfo>
{
  public abstract Task<ISyncEngineService<TSyncInfo>> Create();
}
