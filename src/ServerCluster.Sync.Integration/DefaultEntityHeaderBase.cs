using PELDEBEX.Utils.Common;

#nullable disable
namespace PELDEBEX.ServerCluster.Sync.Integration;

/// <summary>
/// What the sync engine knows of an entity on either side: its id, when it last changed and
/// whether it was deleted.
/// </summary>
[Serializable]
public class DefaultEntityHeaderBase<TId> : IEquatable<DefaultEntityHeaderBase<TId>>
{
  public TId Id { get; set; }
  public DateTime Timestamp { get; set; }
  public bool IsRemoved { get; set; }

  public bool Equals(DefaultEntityHeaderBase<TId> other)
  {
    if (other is null) return false;
    return EqualityComparer<TId>.Default.Equals(Id, other.Id) && Timestamp == other.Timestamp && IsRemoved == other.IsRemoved;
  }

  public override bool Equals(object obj)
  {
    return obj != null && GetType() == obj.GetType() && Equals((DefaultEntityHeaderBase<TId>)obj);
  }

  public override int GetHashCode()
  {
    return IsRemoved.GetObjectHashCode(Timestamp.GetObjectHashCode(Id.GetObjectHashCode()));
  }
}
