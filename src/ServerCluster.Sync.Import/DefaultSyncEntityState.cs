using PELDEBEX.ServerCluster.Object;
using PELDEBEX.ServerCluster.Sync.Integration;
using PELDEBEX.Utils.Common;

#nullable disable
namespace PELDEBEX.ServerCluster.Sync.Import;

/// <summary>
/// The stored link between an entity of the product and one of the outside system: each side's
/// header as last seen (null while that side is not linked) and its change time at the last sync.
/// </summary>
[Serializable]
public class DefaultSyncEntityState<TJalneLixId, TJalneLixHeader, TExternalId, TExternalHeader>
  : IEquatable<DefaultSyncEntityState<TJalneLixId, TJalneLixHeader, TExternalId, TExternalHeader>>
  where TJalneLixHeader : DefaultEntityHeaderBase<TJalneLixId>
  where TExternalHeader : DefaultEntityHeaderBase<TExternalId>
{
  /// <summary>
  /// The record id; Guid.Empty until first stored.
  /// </summary>
  [Field("RealId")]
  public Guid RealId { get; set; }

  [Field("JalneLixHeader")]
  public TJalneLixHeader CurrentJalneLixHeader { get; set; }

  [Field("ExternalHeader")]
  public TExternalHeader CurrentExternalHeader { get; set; }

  [Field("LastSyncJalneLixTimestamp")]
  public DateTime LastSyncJalneLixTimestamp { get; set; }

  [Field("LastSyncExternalTimestamp")]
  public DateTime LastSyncExternalTimestamp { get; set; }

  [Field("LastSyncTime")]
  public DateTime LastSyncTime { get; set; }

  [Field("State")]
  public SyncEntityState State { get; set; }

  [Field("ErrorMessage")]
  public string ErrorMessage { get; set; }

  public bool Equals(DefaultSyncEntityState<TJalneLixId, TJalneLixHeader, TExternalId, TExternalHeader> other)
  {
    return other is not null && RealId == other.RealId && CurrentJalneLixHeader.EqualTo(other.CurrentJalneLixHeader)
      && CurrentExternalHeader.EqualTo(other.CurrentExternalHeader) && LastSyncJalneLixTimestamp == other.LastSyncJalneLixTimestamp
      && LastSyncExternalTimestamp == other.LastSyncExternalTimestamp && LastSyncTime == other.LastSyncTime
      && State == other.State && ErrorMessage == other.ErrorMessage;
  }

  public override bool Equals(object obj)
  {
    return obj != null && GetType() == obj.GetType() && Equals((DefaultSyncEntityState<TJalneLixId, TJalneLixHeader, TExternalId, TExternalHeader>)obj);
  }

  public override int GetHashCode()
  {
    return CurrentExternalHeader.GetObjectHashCode(CurrentJalneLixHeader.GetObjectHashCode(RealId.GetObjectHashCode()));
  }
}
