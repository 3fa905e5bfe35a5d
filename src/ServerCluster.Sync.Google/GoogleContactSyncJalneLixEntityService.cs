/*
 * Adapts the contact sync service to the generic product-side entity service: each operation
 * forwards to contactSyncService, and JalneLixContact bundles the contact record with its company
 * names and photo so they travel together. Save and Update replace the entity's ContactLong with
 * what the service returns, so the ids and timestamp that GetId and GetEntityHeader read come from
 * the stored record.
 */
using PELDEBEX.ServerCluster.Sync.Import;
using PELDEBEX.ServerCluster.Sync.Integration;

#nullable disable
namespace PELDEBEX.ServerCluster.Sync.Google;

/// <summary>
/// The product side of the contact sync: reads and writes the owner's contacts, with their
/// company names and photo, through the contact sync service.
/// </summary>
public class GoogleContactSyncJalneLixEntityService : DefaultSyncJalneLixEntityService<Guid,
  JalneLixContactHeader, JalneLixContact>, IGoogleContactSyncJalneLixEntityService
{
  private readonly IContactSyncService contactSyncService;

  public GoogleContactSyncJalneLixEntityService(IContactSyncService contactSyncService)
  {
    this.contactSyncService = contactSyncService;
  }

  /// <summary>
  /// Null when the contact no longer exists.
  /// </summary>
  public override async Task<JalneLixContact> Get(AccountBase account, Guid id)
  {
    var contactLong = await this.contactSyncService.Get(id);
    if (contactLong == null)
    {
      return null;
    }

    // A null company list becomes an empty one; the photo is kept as the service returns it.
    return new JalneLixContact
    {
      ContactLong = contactLong,
      CompanyNames = await this.contactSyncService.GetCompanyNames(id) ?? new List<string>(),
      PhotoBytes = await this.contactSyncService.GetPhoto(id)
    };
  }

  public override async Task<JalneLixContact> Save(AccountBase account, JalneLixContact entity)
  {
    entity.ContactLong = await this.contactSyncService.Save(entity.ContactLong, entity.CompanyNames, entity.PhotoBytes);
    return entity;
  }

  public override async Task<JalneLixContact> Update(AccountBase account, JalneLixContact entity)
  {
    entity.ContactLong = await this.contactSyncService.Update(entity.ContactLong, entity.CompanyNames, entity.PhotoBytes);
    return entity;
  }

  public override async Task Delete(AccountBase account, Guid id)
  {
    await this.contactSyncService.Delete(id);
  }

  /// <summary>
  /// Needs ContactLong and its Contact set, or this throws.
  /// </summary>
  public override Guid GetId(JalneLixContact entity)
  {
    return entity.ContactLong.Contact.Id;
  }

  /// <summary>
  /// IsRemoved follows the caller's flag; EmailAddresses must not be null, since Select would throw
  /// on it.
  /// </summary>
  public override JalneLixContactHeader GetEntityHeader(AccountBase account, JalneLixContact entity, bool isDeleteOperation)
  {
    return new JalneLixContactHeader
    {
      Id = entity.ContactLong.Contact.Id,
      Timestamp = entity.ContactLong.Timestamp,
      IsRemoved = isDeleteOperation,
      EmailAddresses = entity.ContactLong.EmailAddresses.Select(e => e.Email).ToList()
    };
  }
}
