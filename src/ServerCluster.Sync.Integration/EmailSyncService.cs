using PELDEBEX.ServerCluster.Server.Config;

namespace PELDEBEX.ServerCluster.Sync.Integration;

/// <summary>
/// The mail pick-up folder is "mail" in the data folder; it is created when asked for.
/// </summary>
public class EmailSyncService : IEmailSyncService
{
  public string MailFolder => Directory.CreateDirectory(Path.Combine(AppSettings.DataFolder, "mail")).FullName;
}
