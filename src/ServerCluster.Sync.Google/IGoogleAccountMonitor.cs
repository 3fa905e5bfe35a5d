namespace PELDEBEX.ServerCluster.Sync.Google;

/// <summary>
/// Keeps the per-account services in step with the configured Google accounts.
/// </summary>
public interface IGoogleAccountMonitor : IMonitor
{
  void Run();
}
