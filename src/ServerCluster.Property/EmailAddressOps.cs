#nullable disable
using PELDEBEX.ServerCluster.Database;
using PELDEBEX.ServerCluster.Object;
using PELDEBEX.Utils.Common;

namespace PELDEBEX.ServerCluster.Property;

/// <summary>
/// Finds the product's entities by email address: the contacts of the contact store (contacts.json,
/// the records of Integration.ContactSyncService).
/// </summary>
public static class EmailAddressOps
{
  public const string ContactsFileName = "contacts.json";

  /// <summary>The owner's contacts that carry the address.</summary>
  public static IEnumerable<Object.Entity> LoadAllEntitiesByEmailAddress(Access access, Guid ownerId, string email)
  {
    return access.Load(ContactsFileName)
      .Where(c => (Guid?)c["OwnerId"] == ownerId && (bool?)c["IsRemoved"] != true
                  && c.SelectToken("ContactLong.EmailAddresses")?.Any(e => ((string)e["Email"]).EqualsInvariant(email)) == true)
      .Select(c => new Object.Entity(EntityType.Contact, (Guid)c.SelectToken("ContactLong.Contact.Id")))
      .ToList();
  }

  /// <summary>Entities shared with the owner: the contact store keeps no shares, so none.</summary>
  public static IEnumerable<Object.Entity> LoadAllSharedEntitiesByEmailAddress(Access access, Guid ownerId, string email)
  {
    return Enumerable.Empty<Object.Entity>();
  }
}
