#nullable disable
namespace PELDEBEX.ServerCluster.Module;

/// <summary>
/// A Google calendar or mail label chosen for sync.
/// </summary>
[Serializable]
public class GoogleFolder
{
  public string Id { get; set; }
  public string Path { get; set; }
}
