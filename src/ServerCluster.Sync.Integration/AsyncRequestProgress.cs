#nullable disable
namespace PELDEBEX.ServerCluster.Sync.Integration;

/// <summary>
/// One progress report of a running sync.
/// </summary>
public class AsyncRequestProgress
{
  public string Name { get; set; }
  public string Message { get; set; }
}
