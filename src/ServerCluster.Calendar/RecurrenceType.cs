#nullable disable
namespace PELDEBEX.ServerCluster.Calendar;

public enum RecurrenceType
{
  SINGLE_APPOINTMENT,
  RECURRING_SERIES,
  RECURRING_EXCEPTION,
  RECURRING_EXCEPTION_DELETED,
  /// <summary>A series defined by its pattern.</summary>
  Pattern = RECURRING_SERIES
}
