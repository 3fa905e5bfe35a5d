/*
 * Stores the product's contacts as a JSON list of records opened through Change, with write set to
 * true for Save, Update and Delete. Reads go through Find, which skips deleted records, while
 * LoadAllHeaders also returns deleted ones so that the sync sees the deletion. Every write stamps
 * the contact with a time later than all stored times.
 */
using PELDEBEX.ServerCluster.Client;
using PELDEBEX.ServerCluster.Server.Config;
using PELDEBEX.Utils.Json;

#nullable disable
namespace PELDEBEX.ServerCluster.Sync.Integration;

/// <summary>
/// The product's contacts in contacts.json of the data folder: one record per contact, with its
/// company names (each once, ignoring case) and photo; a deleted contact keeps only its id, owner and deletion time.
/// </summary>
public class ContactSyncService : IContactSyncService
{
  private class Record
  {
    public Guid OwnerId { get; set; }
    public bool IsRemoved { get; set; }
    public ContactLong ContactLong { get; set; }
    public IList<string> CompanyNames { get; set; } = new List<string>();
    public byte[] PhotoBytes { get; set; }
  }

  private static string FilePath => Path.Combine(AppSettings.DataFolder, "contacts.json");

  /// <summary>
  /// Removed records are included, flagged by IsRemoved; only times strictly after changedSince
  /// count.
  /// </summary>
  public Task<IList<JalneLixContactHeader>> LoadAllHeaders(Guid ownerId, DateTime changedSince)
  {
    return Task.FromResult<IList<JalneLixContactHeader>>(Change(records => records
      .Where(e => e.OwnerId == ownerId && e.ContactLong.Timestamp > changedSince)
      .Select(e => new JalneLixContactHeader
      {
        Id = e.ContactLong.Contact.Id,
        Timestamp = e.ContactLong.Timestamp,
        IsRemoved = e.IsRemoved,
        EmailAddresses = e.ContactLong.EmailAddresses.Select(a => a.Email).ToList()
      }).ToList(), false));
  }

  public Task<ContactLong> Get(Guid id)
  {
    return Task.FromResult(Find(id)?.ContactLong);
  }

  public Task<IList<string>> GetCompanyNames(Guid id)
  {
    return Task.FromResult(Find(id)?.CompanyNames);
  }

  public Task<byte[]> GetPhoto(Guid id)
  {
    return Task.FromResult(Find(id)?.PhotoBytes);
  }

  public Task<ContactLong> Save(ContactLong contactLong, IList<string> companyNames, byte[] photoBytes)
  {
    // Only Save assigns an id; Update writes the contact under whatever id it carries.
    if (contactLong.Contact.Id == Guid.Empty) contactLong.Contact.Id = Guid.NewGuid();
    return Task.FromResult(Write(contactLong, companyNames, photoBytes));
  }

  public Task<ContactLong> Update(ContactLong contactLong, IList<string> companyNames, byte[] photoBytes)
  {
    return Task.FromResult(Write(contactLong, companyNames, photoBytes));
  }

  public Task Delete(Guid id)
  {
    Change(records =>
    {
      // Only a live record is turned into a deletion marker; deleting an unknown or already
      // deleted id changes nothing.
      foreach (var record in records.Where(e => e.ContactLong.Contact.Id == id && !e.IsRemoved))
      {
        record.IsRemoved = true;
        record.CompanyNames = new List<string>();
        record.PhotoBytes = null;
        // The stub keeps the id, the owner entity and a new time, which is all a removed header
        // needs.
        record.ContactLong = new ContactLong { Contact = new Contact { Id = id }, OwnerEntity = record.ContactLong.OwnerEntity, Timestamp = NextTimestamp(records) };
      }
      return records;
    }, true);
    return Task.CompletedTask;
  }

  private Record Find(Guid id)
  {
    return Change(records => records.Where(e => e.ContactLong.Contact.Id == id && !e.IsRemoved).ToList(), false).FirstOrDefault();
  }

  private static ContactLong Write(ContactLong contactLong, IList<string> companyNames, byte[] photoBytes)
  {
    var id = contactLong.Contact.Id;
    Change(records =>
    {
      // The time is taken before the old record is dropped, so the new time is later than the one
      // it replaces.
      contactLong.Timestamp = NextTimestamp(records);
      // Removes any record with this id, deletion markers included, so saving a deleted id brings
      // it back.
      records.RemoveAll(e => e.ContactLong.Contact.Id == id);
      // Company names are kept once each, ignoring case, with the first spelling winning; null
      // becomes an empty list.
      records.Add(new Record
      {
        OwnerId = contactLong.OwnerEntity.Id, ContactLong = contactLong, CompanyNames = (companyNames ?? new List<string>()).Distinct(StringComparer.OrdinalIgnoreCase).ToList(), PhotoBytes = photoBytes
      });
      return records;
    }, true);
    return contactLong;
  }

  private static DateTime NextTimestamp(List<Record> records) => ChangeTime.After(records.Select(e => e.ContactLong.Timestamp));

  private static T Change<T>(Func<List<Record>, T> action, bool write)
  {
    return JsonUtils.ChangeFile(FilePath, action, write);
  }
}
