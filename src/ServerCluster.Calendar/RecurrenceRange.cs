/*
 * How a series ends: never, by a date, or after a count.
 */
#nullable disable
namespace PELDEBEX.ServerCluster.Calendar;

public enum RecurrenceRange
{
  NO_END_DATE,
  END_BY_DATE,
  END_AFTER_N_OCCURENCES
}
