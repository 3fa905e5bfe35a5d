namespace PELDEBEX.ServerCluster.Module;

/// <summary>
/// A background monitor that the server starts and stops.
/// </summary>
public interface IMonitor
{
  void Start();
  void Stop();
}
