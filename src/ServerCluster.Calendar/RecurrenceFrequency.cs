/*
 * How often a series repeats, from daily to yearly.
 */
#nullable disable
namespace PELDEBEX.ServerCluster.Calendar;

public enum RecurrenceFrequency
{
  DAILY,
  WEEKLY,
  MONTHLY,
  YEARLY
}
