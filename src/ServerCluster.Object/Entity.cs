#nullable disable
namespace PELDEBEX.ServerCluster.Object;

/// <summary>
/// A reference to one entity of the product: its kind and id. Two references to the same entity
/// are equal.
/// </summary>
[Serializable]
public class Entity : IEquatable<Entity>
{
  public Entity()
  {
  }

  public Entity(EntityType entityType, Guid id)
  {
    EntityType = entityType;
    Id = id;
  }

  public EntityType EntityType { get; set; }
  public Guid Id { get; set; }

  public bool Equals(Entity other)
  {
    return other != null && EntityType == other.EntityType && Id == other.Id;
  }

  public override bool Equals(object obj)
  {
    return Equals(obj as Entity);
  }

  public override int GetHashCode()
  {
    return ((int)EntityType * 397) ^ Id.GetHashCode();
  }
}
