#nullable disable
namespace PELDEBEX.Utils.Mail;

/// <summary>The parts of an RRULE.</summary>
public class RecurrencePattern
{
  public FrequencyType FrequencyType { get; set; }
  public int Interval { get; set; } = 1;
  public RecurrenceRange Range { get; set; }
  /// <summary>UNTIL in UTC; MinValue when there is none.</summary>
  public DateTime EndTime { get; set; }
  /// <summary>COUNT; 0 when there is none.</summary>
  public int Count { get; set; }
  /// <summary>BYDAY; None when there is none.</summary>
  public DayOfWeek DayOfWeek { get; set; }
  public int DayOfMonth { get; set; }
  public WeekOfMonth WeekOfMonth { get; set; }
  public int MonthOfYear { get; set; }
}
