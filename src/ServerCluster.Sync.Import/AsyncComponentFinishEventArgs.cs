#nullable disable
namespace PELDEBEX.ServerCluster.Sync.Import;

/// <summary>
/// A component's sync has finished; Exception is set when it failed.
/// </summary>
public class AsyncComponentFinishEventArgs : EventArgs
{
  public Exception Exception { get; set; }
}
