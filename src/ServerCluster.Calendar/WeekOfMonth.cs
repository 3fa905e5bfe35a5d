/*
 * Which week of the month a series uses, with None and Last.
 */
#nullable disable
namespace PELDEBEX.ServerCluster.Calendar;

public enum WeekOfMonth
{
  None,
  First,
  Second,
  Third,
  Fourth,
  Last
}
