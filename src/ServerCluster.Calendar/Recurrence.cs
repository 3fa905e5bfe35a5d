/*
 * The repeat pattern of a series: its times and time zone, how it ends (never, by a date, or after
 * OccurrenceCount occurrences), and its frequency with Periodicity. It also holds the day, week
 * and month selectors and the moved or cancelled occurrences; DayOfWeek is the flag enum, so
 * several days can be combined.
 */
#nullable disable
namespace PELDEBEX.ServerCluster.Calendar;

[Serializable]
public class Recurrence
{
  public bool AllDay { get; set; }
  public DateTime StartTime { get; set; }
  public DateTime EndTime { get; set; }
  public RecurrenceRange Range { get; set; }
  /// <summary>The Windows time zone id the series repeats in.</summary>
  public string TimeZoneInfoId { get; set; }
  public int Periodicity { get; set; }
  public int OccurrenceCount { get; set; }
  public int DayOfMonth { get; set; }
  public int MonthOfYear { get; set; }
  public RecurrenceFrequency RecurrenceFrequency { get; set; }
  public DayOfWeek DayOfWeek { get; set; }
  public WeekOfMonth WeekOfMonth { get; set; }
  public IList<RecurrenceException> RecurrenceExceptions { get; set; }
}
