#nullable disable
using PELDEBEX.ServerCluster.Calendar;

namespace PELDEBEX.ServerCluster.Sync.Integration;

/// <summary>
/// The product's calendar entries as the calendar sync reads and writes them.
/// </summary>
public interface ICalendarSyncService
{
  /// <summary>Headers of the owner's entries changed after <paramref name="changedSince"/>, deleted ones as removed headers.</summary>
  Task<IList<JalneLixCalendarHeader>> LoadAllHeaders(Guid ownerId, DateTime changedSince);

  /// <summary>The entry, or null when there is none.</summary>
  Task<CalendarLong> Get(Guid id);
  Task<CalendarLong> Save(CalendarLong calendarLong);
  Task<CalendarLong> Update(CalendarLong calendarLong);
  Task Delete(Guid id);

  /// <summary>The recurrence (series) id of an entry; Guid.Empty when not found.</summary>
  Task<Guid> GetRecurrenceId(Guid appointmentId);

  /// <summary>The ids of the moved and cancelled occurrences of a series.</summary>
  Task<IList<Guid>> GetRecurrenceExceptionIds(Guid recurrenceId);

  /// <summary>The id of the series entry of a recurrence id; Guid.Empty when not found.</summary>
  Task<Guid> GetAppointmentId(Guid recurrenceId);

  /// <summary>The start (UTC) of a series entry; MinValue when unknown.</summary>
  Task<DateTime> GetOriginalStartTime(Guid appointmentId);
}
