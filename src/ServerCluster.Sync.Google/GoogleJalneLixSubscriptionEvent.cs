namespace PELDEBEX.ServerCluster.Sync.Google;

/// <summary>
/// The hub methods the hub invokes.
/// </summary>
public static class GoogleJalneLixSubscriptionEvent
{
  /// <summary>
  /// A calendar notice; its set holds Constants.CalendarTypeName.
  /// </summary>
  public const string GoogleCalendarEvent = "GoogleCalendarEvent";
}
