using PELDEBEX.ServerCluster.Property;

#nullable disable
namespace PELDEBEX.ServerCluster.Client;

/// <summary>
/// A contact with its owner, linked companies, addresses and the time it last changed.
/// </summary>
[Serializable]
public class ContactLong
{
  public Contact Contact { get; set; }
  public Object.Entity OwnerEntity { get; set; }
  public IList<Object.Entity> BusinessEntities { get; set; } = new List<Object.Entity>();
  public IList<EmailAddress> EmailAddresses { get; set; } = new List<EmailAddress>();
  public IList<PhoneNumber> PhoneNumbers { get; set; } = new List<PhoneNumber>();
  public IList<PostAddress> PostAddresses { get; set; } = new List<PostAddress>();
  public DateTime Timestamp { get; set; }
}
