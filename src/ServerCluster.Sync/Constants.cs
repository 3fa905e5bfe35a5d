namespace PELDEBEX.ServerCluster.Sync;

public static class Constants
{
  /// <summary>
  /// The first watermark of a sync: older than every stored timestamp.
  /// </summary>
  public static readonly DateTime MinSyncDate = new DateTime(1753, 1, 1, 0, 0, 0, DateTimeKind.Utc);

  /// <summary>
  /// The entity type name of the calendar sync, also sent in calendar push notices.
  /// </summary>
  public const string CalendarTypeName = "Calendar";

  public const string EmlFileExtension = ".eml";
}
