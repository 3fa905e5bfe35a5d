/*
 * A reminder of a calendar item: how it reminds and when.
 */
#nullable disable
namespace PELDEBEX.ServerCluster.Calendar;

[Serializable]
public class Reminder
{
  public Entity.ReminderType ReminderType { get; set; }
  /// <summary>Minutes before the start.</summary>
  public int TimeBeforeStart { get; set; }
}
