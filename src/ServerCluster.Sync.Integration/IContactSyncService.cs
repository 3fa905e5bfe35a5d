using PELDEBEX.ServerCluster.Client;

#nullable disable
namespace PELDEBEX.ServerCluster.Sync.Integration;

/// <summary>
/// The product's contacts as the sync sees them. Each write sets the contact's Timestamp; a deleted
/// contact stays as a removed header.
/// </summary>
public interface IContactSyncService
{
  /// <summary>
  /// The owner's contacts changed after the given time, deleted ones as removed headers.
  /// </summary>
  Task<IList<JalneLixContactHeader>> LoadAllHeaders(Guid ownerId, DateTime changedSince);

  /// <summary>
  /// The contact, or null when there is none (or it was deleted).
  /// </summary>
  Task<ContactLong> Get(Guid id);

  Task<IList<string>> GetCompanyNames(Guid id);
  Task<byte[]> GetPhoto(Guid id);

  /// <summary>
  /// Stores a new contact (an empty Contact.Id gets a new one) and returns it as stored.
  /// </summary>
  Task<ContactLong> Save(ContactLong contactLong, IList<string> companyNames, byte[] photoBytes);

  Task<ContactLong> Update(ContactLong contactLong, IList<string> companyNames, byte[] photoBytes);
  Task Delete(Guid id);
}
