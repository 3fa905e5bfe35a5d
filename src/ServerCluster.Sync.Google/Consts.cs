namespace PELDEBEX.ServerCluster.Sync.Google;

/// <summary>
/// Names the module sets in one place and reads in another (component names, hub method and
/// notice names, persistence keys).
/// </summary>
public static class Consts
{
  public const string GoogleAccountCalendarSubscriptionServiceName = "CalendarChannel";

  /// <summary>
  /// The email subscription component's name; the email refresh lists it to run first.
  /// </summary>
  public const string GoogleAccountEmailSubscriptionServiceName = "EmailChannel";

  public const string GoogleAccountEmailJalneLixModificationServiceName = "GoogleAccountEmailJalneLixSubscriptionService";

  /// <summary>
  /// The hub method the hub invokes for mail notices.
  /// </summary>
  public const string GmailJalneLixSubscriptionKey = "GmailNotification";

  /// <summary>
  /// The entry of a mail notice's set that starts a mail sync.
  /// </summary>
  public const string GmailSyncTask = "GmailSyncTask";

  public const string PrefixOfSubscriptionKey = "SubscriptionData-Calendar-";
}
