#nullable disable
namespace PELDEBEX.ServerCluster.Calendar;

public enum CalendarType
{
  APPOINTMENT,
  MEETING,
  /// <summary>An item with people other than the owner: only these get contact relations.</summary>
  User = MEETING
}
