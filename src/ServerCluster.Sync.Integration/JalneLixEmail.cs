#nullable disable
namespace PELDEBEX.ServerCluster.Sync.Integration;

/// <summary>
/// A mail handed to the product: its .eml files, one per direction.
/// </summary>
[Serializable]
public class JalneLixEmail
{
  public Guid Id { get; set; }
  public string Subject { get; set; }
  public IList<string> EmlFilePaths { get; set; } = new List<string>();
}
