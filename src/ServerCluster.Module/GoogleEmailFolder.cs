/*
 * A synced mail label: name, parent, selectable (true by default) and has-children flags.
 */
#nullable disable
namespace PELDEBEX.ServerCluster.Module;

[Serializable]
public class GoogleEmailFolder : GoogleFolder
{
  public string Name { get; set; }
  public string ParentId { get; set; }
  public bool CanSelect { get; set; } = true;
  public bool HasChildren { get; set; }
}
