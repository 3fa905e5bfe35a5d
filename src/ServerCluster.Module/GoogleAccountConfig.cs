#nullable disable
namespace PELDEBEX.ServerCluster.Module;

/// <summary>
/// What a Google account syncs: the calendar and mail folders and the switches of each sync.
/// </summary>
[Serializable]
public class GoogleAccountConfig
{
  public IList<GoogleCalendarFolder> CalendarSyncFolders { get; set; } = new List<GoogleCalendarFolder>();
  public IList<GoogleEmailFolder> EmailSyncFolders { get; set; } = new List<GoogleEmailFolder>();
  public IList<GoogleEmailFolder> IncomingEmailSyncFolders { get; set; } = new List<GoogleEmailFolder>();
  public IList<GoogleEmailFolder> OutgoingEmailSyncFolders { get; set; } = new List<GoogleEmailFolder>();
  public GoogleSyncConfig CalendarSyncConfig { get; set; } = new GoogleSyncConfig();
  public GoogleContactSyncConfig ContactSyncConfig { get; set; } = new GoogleContactSyncConfig();
  public GoogleEmailSyncConfig EmailSyncConfig { get; set; } = new GoogleEmailSyncConfig();
}

/// <summary>
/// Whether a sync runs and which changes it carries in each direction.
/// </summary>
[Serializable]
public class GoogleSyncConfig
{
  public bool IsEnabled { get; set; }
  public bool IsSyncAddFromExternal { get; set; }
  public bool IsSyncUpdateFromExternal { get; set; }
  public bool IsSyncDeleteFromExternal { get; set; }
  public bool IsSyncAddFromJalneLix { get; set; }
  public bool IsSyncUpdateFromJalneLix { get; set; }
  public bool IsSyncDeleteFromJalneLix { get; set; }
}

[Serializable]
public class GoogleContactSyncConfig : GoogleSyncConfig
{
  public string DefaultCountryCode { get; set; }
}

[Serializable]
public class GoogleEmailSyncConfig
{
  public bool IsEnabled { get; set; }
  public DateTime SyncAfter { get; set; }
}
