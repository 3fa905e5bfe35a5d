using PELDEBEX.Utils.Common;

#nullable disable
namespace PELDEBEX.ServerCluster.Sync.Integration;

/// <summary>
/// A contact of the product as the sync engine sees it, with its email addresses (the keys that pair
/// it with a contact of the other side).
/// </summary>
[Serializable]
public class JalneLixContactHeader : DefaultEntityHeaderBase<Guid>
{
  public IList<string> EmailAddresses { get; set; } = new List<string>();

  public override bool Equals(object obj)
  {
    return base.Equals(obj) && EmailAddresses.EqualTo(((JalneLixContactHeader)obj).EmailAddresses);
  }

  public override int GetHashCode()
  {
    return EmailAddresses.GetObjectHashCode(base.GetHashCode());
  }
}
