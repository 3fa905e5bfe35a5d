namespace PELDEBEX.ServerCluster.Sync.Import;

/// <summary>
/// Builds a fresh sync engine for each pass.
/// </summary>
public interface ISyncEngineServiceFactory<TSyncInfo>
{
  Task<ISyncEngineService<TSyncInfo>> Create();
}
