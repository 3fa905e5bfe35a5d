/*
 * Keeps all of the product's calendar entries, plus a row for each deleted one, in one JSON store
 * that every method opens through Use, with write set only for Save, Update and Delete. Each write
 * stamps a change time later than every stored time, so LoadAllHeaders can return everything
 * changed after the caller's last seen time, both live entries and deletions. Entries of one
 * recurring series share a RecurrenceId, which the series lookups use to find the series entry and
 * its exceptions.
 */
#nullable disable
using PELDEBEX.ServerCluster.Calendar;
using PELDEBEX.ServerCluster.Server.Config;
using PELDEBEX.Utils.Json;

namespace PELDEBEX.ServerCluster.Sync.Integration;

/// <summary>
/// The product's calendar entries in "calendars.json" of the data folder; a deleted entry leaves a
/// removed row so that the next header load reports it.
/// </summary>
public class CalendarSyncService : ICalendarSyncService
{
  private class Store
  {
    public List<CalendarLong> Items { get; set; } = new();
    public List<Removed> Removed { get; set; } = new();
  }

  /// <summary>
  /// A deletion row keeps the owner and UId so that a removed header can still be built for that
  /// owner.
  /// </summary>
  private class Removed
  {
    public Guid Id { get; set; }
    public Guid OwnerId { get; set; }
    public string UId { get; set; }
    public DateTime Timestamp { get; set; }
  }

  private static string FilePath => Path.Combine(AppSettings.DataFolder, "calendars.json");

  private static T Use<T>(Func<Store, T> action, bool write = false)
  {
    return JsonUtils.ChangeFile(FilePath, action, write);
  }

  /// <summary>
  /// Guid.Empty never matches, so entries that belong to no series are never grouped together.
  /// </summary>
  private static IEnumerable<CalendarLong> Series(Store s, Guid recurrenceId) =>
    s.Items.Where(c => c.Calendar.RecurrenceId == recurrenceId && recurrenceId != Guid.Empty);

  public Task<IList<JalneLixCalendarHeader>> LoadAllHeaders(Guid ownerId, DateTime changedSince)
  {
    return Task.FromResult(Use(s => (IList<JalneLixCalendarHeader>)s.Items
      .Where(c => c.Calendar.OwnerId == ownerId && c.Timestamp > changedSince)
      .Select(c => new JalneLixCalendarHeader { Id = c.Calendar.Id, Timestamp = c.Timestamp, UId = c.Calendar.UID })
      .Concat(s.Removed.Where(r => r.OwnerId == ownerId && r.Timestamp > changedSince)
        .Select(r => new JalneLixCalendarHeader { Id = r.Id, Timestamp = r.Timestamp, UId = r.UId, IsRemoved = true }))
      .ToList()));
  }

  public Task<CalendarLong> Get(Guid id)
  {
    return Task.FromResult(Use(s => s.Items.FirstOrDefault(c => c.Calendar.Id == id)));
  }

  public Task<CalendarLong> Save(CalendarLong calendarLong)
  {
    return Task.FromResult(Use(s => Put(s, calendarLong), true));
  }

  public Task<CalendarLong> Update(CalendarLong calendarLong)
  {
    return Task.FromResult(Use(s => Put(s, calendarLong), true));
  }

  /// <summary>
  /// Save and Update both come here, so either one inserts a missing entry or replaces the stored
  /// entry with the same id.
  /// </summary>
  private static CalendarLong Put(Store s, CalendarLong calendarLong)
  {
    var calendar = calendarLong.Calendar;
    if (calendar.Id == Guid.Empty) calendar.Id = Guid.NewGuid();
    var stored = s.Items.FirstOrDefault(c => c.Calendar.Id == calendar.Id);
    // A series keeps its recurrence id; a new series gets one.
    if (calendar.RecurrenceType == RecurrenceType.RECURRING_SERIES && calendar.RecurrenceId == Guid.Empty)
      calendar.RecurrenceId = stored?.Calendar.RecurrenceId is Guid id && id != Guid.Empty ? id : Guid.NewGuid();
    // The store keeps each relation once.
    calendarLong.ItemRelations = calendarLong.ItemRelations?
      .GroupBy(r => (r.RightType, r.LeftType, r.LeftId, r.Direction)).Select(g => g.First()).ToList();
    // The time is taken while the old version is still stored, so the new time is later than it;
    // e.g. if the old entry has 10:00:00 and the clock has not passed that, the new time is
    // 10:00:00 plus one tick.
    calendarLong.Timestamp = NextTimestamp(s);
    if (stored != null) s.Items.Remove(stored);
    s.Items.Add(calendarLong);
    return calendarLong;
  }

  public Task Delete(Guid id)
  {
    return Task.FromResult(Use(s =>
    {
      var stored = s.Items.FirstOrDefault(c => c.Calendar.Id == id);
      // An unknown id writes nothing and adds no deletion row.
      if (stored == null) return false;
      s.Items.Remove(stored);
      s.Removed.Add(new Removed { Id = id, OwnerId = stored.Calendar.OwnerId, UId = stored.Calendar.UID, Timestamp = NextTimestamp(s) });
      return true;
    }, true));
  }

  /// <summary>
  /// Deletion rows count too, so a later save never gets a time at or before a deletion.
  /// </summary>
  private static DateTime NextTimestamp(Store s) => ChangeTime.After(s.Items.Select(c => c.Timestamp).Concat(s.Removed.Select(r => r.Timestamp)));

  public Task<Guid> GetRecurrenceId(Guid appointmentId)
  {
    return Task.FromResult(Use(s => s.Items.FirstOrDefault(c => c.Calendar.Id == appointmentId)?.Calendar.RecurrenceId ?? Guid.Empty));
  }

  public Task<IList<Guid>> GetRecurrenceExceptionIds(Guid recurrenceId)
  {
    // Returns everything in the series except the series entry itself; an empty recurrence id
    // gives an empty list.
    return Task.FromResult(Use(s => (IList<Guid>)Series(s, recurrenceId)
      .Where(c => c.Calendar.RecurrenceType != RecurrenceType.RECURRING_SERIES).Select(c => c.Calendar.Id).ToList()));
  }

  public Task<Guid> GetAppointmentId(Guid recurrenceId)
  {
    return Task.FromResult(Use(s => Series(s, recurrenceId)
      .FirstOrDefault(c => c.Calendar.RecurrenceType == RecurrenceType.RECURRING_SERIES)?.Calendar.Id ?? Guid.Empty));
  }

  public Task<DateTime> GetOriginalStartTime(Guid appointmentId)
  {
    return Task.FromResult(Use(s => s.Items.FirstOrDefault(c => c.Calendar.Id == appointmentId)?.Calendar.StartTime ?? DateTime.MinValue));
  }
}
