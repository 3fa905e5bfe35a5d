#nullable disable
namespace PELDEBEX.ServerCluster.Relation;

/// <summary>Links an item (the right side) to an entity of the product (the left side).</summary>
[Serializable]
public class ItemRelation
{
  public ItemType RightType { get; set; }
  public Object.EntityType LeftType { get; set; }
  public Guid LeftId { get; set; }
  public ItemDirection Direction { get; set; }
}
