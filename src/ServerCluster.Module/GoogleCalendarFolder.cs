/*
 * A synced calendar with its default time zone, default and primary flags and reminders.
 */
#nullable disable
namespace PELDEBEX.ServerCluster.Module;

[Serializable]
public class GoogleCalendarFolder : GoogleFolder
{
  public string DefaultTimeZoneId { get; set; }
  public bool IsDefault { get; set; }
  public bool IsPrimary { get; set; }
  public IList<EventReminder> Reminders { get; set; }
}
