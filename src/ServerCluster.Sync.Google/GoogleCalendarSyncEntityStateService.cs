/*
 * Specialises the shared sync-state service for calendar events. The base stores states through
 * the DAO it is given, and this class supplies the clause that scopes them to one account. Its
 * lookups map an appointment id to a Google event id and back through each state's current
 * headers.
 */
#nullable disable
using System.Linq.Expressions;
using PELDEBEX.ServerCluster.Sync.Import;
using PELDEBEX.ServerCluster.Sync.Integration;

namespace PELDEBEX.ServerCluster.Sync.Google;

/// <summary>
/// The calendar sync states of each account (by its email address), with the id lookups between
/// Google events and the product's appointments.
/// </summary>
public class GoogleCalendarSyncEntityStateService : DefaultSyncEntityStateService<Guid, JalneLixCalendarHeader, GoogleEventId, GoogleEventHeader, GoogleCalendarSyncEntityState>, IGoogleCalendarSyncEntityStateService
{
  public GoogleCalendarSyncEntityStateService(IGoogleCalendarSyncEntityStateDao googleCalendarSyncEntityStateDao) : base(googleCalendarSyncEntityStateDao)
  {
  }

  /// <summary>
  /// The cast throws for any account that is not a GoogleAccount.
  /// </summary>
  protected override Expression<Func<GoogleCalendarSyncEntityState, bool>> GetCommonWhereClause(AccountBase account)
  {
    var googleAccount = (GoogleAccount)account;
    return entityState => entityState != null && entityState.UserName == googleAccount.EmailAddress;
  }

  public GoogleEventId GetGoogleEventId(string username, Guid jalneLixId)
  {
    // Returns null when no matching state has a Google header; if several match, the first one
    // found wins.
    return m_objectDao.Find(e => e.UserName == username && e.CurrentJalneLixHeader != null && e.CurrentJalneLixHeader.Id == jalneLixId)
      .FirstOrDefault(e => e.CurrentExternalHeader != null)?.CurrentExternalHeader.Id;
  }

  public Guid GetJalneLixAppointmentId(string username, GoogleEventId googleEventId)
  {
    // Guid.Empty means no linked appointment was found.
    return m_objectDao.Find(e => e.UserName == username && e.CurrentExternalHeader != null && googleEventId.Equals(e.CurrentExternalHeader.Id))
      .FirstOrDefault(e => e.CurrentJalneLixHeader != null)?.CurrentJalneLixHeader.Id ?? Guid.Empty;
  }

  public void DeleteByJalneLixIds(string username, IList<Guid> jalnelixIds)
  {
    // Removes every state of that user whose product header id is in the list; an empty list
    // removes none.
    m_objectDao.Delete(e => e.UserName == username && e.CurrentJalneLixHeader != null && jalnelixIds.Contains(e.CurrentJalneLixHeader.Id));
  }
}
