/*
 * A calendar item's core fields: its owner and editors, subject, location, times, participants and
 * reminder status, plus its type, meeting status and role in a recurrence. It is serializable, and
 * CalendarLong wraps it with body text, pattern, reminders and relations.
 */
#nullable disable
namespace PELDEBEX.ServerCluster.Calendar;

[Serializable]
public class Calendar
{
  public Guid Id { get; set; }
  public Guid OwnerId { get; set; }
  public Guid CreatedBy { get; set; }
  public Guid ModifiedBy { get; set; }
  /// <summary>The series an occurrence belongs to (a series holds its own id).</summary>
  public Guid RecurrenceId { get; set; }
  public Guid BodyBinaryFileId { get; set; }
  public string Subject { get; set; }
  public string Location { get; set; }
  public string UID { get; set; }
  public string Organizer { get; set; }
  public string OrganizerName { get; set; }
  public bool AllDay { get; set; }
  public DateTime StartTime { get; set; }
  public DateTime EndTime { get; set; }
  public DateTime OriginalDate { get; set; }
  /// <summary>0 = free, 2 = busy.</summary>
  public int VisualStatusId { get; set; }
  public Participant[] Participants { get; set; }
  public CalendarType CalendarType { get; set; }
  public MeetingStatus MeetingStatus { get; set; }
  public RecurrenceType RecurrenceType { get; set; }
}
