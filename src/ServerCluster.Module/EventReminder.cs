#nullable disable
using PELDEBEX.Utils.Mail;

namespace PELDEBEX.ServerCluster.Module;

/// <summary>
/// A default reminder of a calendar folder.
/// </summary>
[Serializable]
public class EventReminder
{
  public ReminderType Method { get; set; }
  public int? Minutes { get; set; }
}
