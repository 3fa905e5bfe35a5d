/*
 * Days as flags combined by bitwise OR; Weekdays is 1+2+4+8+16 = 31, All is 127.
 */
#nullable disable
namespace PELDEBEX.ServerCluster.Calendar;

[Flags]
public enum DayOfWeek
{
  None = 0,
  Monday = 1,
  Tuesday = 2,
  Wednesday = 4,
  Thursday = 8,
  Friday = 16,
  Saturday = 32,
  Sunday = 64,
  Weekdays = Monday | Tuesday | Wednesday | Thursday | Friday,
  All = Weekdays | Saturday | Sunday
}
