using PELDEBEX.Utils.Common;

#nullable disable
namespace PELDEBEX.ServerCluster.Sync.Integration;

/// <summary>
/// A calendar entry of the product as the sync engine sees it, with its iCalendar UId.
/// </summary>
[Serializable]
public class JalneLixCalendarHeader : DefaultEntityHeaderBase<Guid>
{
  public string UId { get; set; }

  public override bool Equals(object obj)
  {
    return base.Equals(obj) && UId.EqualTo(((JalneLixCalendarHeader)obj).UId);
  }

  public override int GetHashCode()
  {
    return UId.GetObjectHashCode(base.GetHashCode());
  }
}
