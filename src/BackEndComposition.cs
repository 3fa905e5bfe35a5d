using PELDEBEX.ServerCluster.License;
using PELDEBEX.ServerCluster.Sync.Integration;

#nullable disable
namespace PELDEBEX.ServerCluster.Sync.Google;

/// <summary>
/// The back end's object graph (one instance of each service, as the start builds it); tests build
/// it too. The product's own side keeps its data in AppSettings.DataFolder.
/// </summary>
public class BackEndComposition
{
  public BackEndComposition()
  {
    // The product's own side
    Accounts = new SyncAccountService();
    Progress = new SyncAccountProgressServiceFactory();
    AccountEvents = new SyncAccountEventService();
    MailEvents = new EmailSyncEventService();
    Store = new SyncPersistentService();
    Licences = new RefusingUserLicenseService();

    // Per account (the licence refuses every owner before the parts still missing here are used)
    PerAccount = new GoogleAccountSyncServiceFactory(ComponentFactory, Progress, AccountEvents, EmailSend, MailEvents, AccountInfo, Licences);
    Monitor = new GoogleAccountMonitor(Accounts, PerAccount);
  }

  public SyncAccountService Accounts { get; }
  public SyncAccountProgressServiceFactory Progress { get; }
  public SyncAccountEventService AccountEvents { get; }
  public EmailSyncEventService MailEvents { get; }
  public SyncPersistentService Store { get; }
  public IUserLicenseService Licences { get; }

  public IGoogleAccountInfoService AccountInfo { get; }
  public IGoogleEmailSendService EmailSend { get; }
  public IGoogleAccountComponentServiceFactory ComponentFactory { get; }
  public GoogleAccountSyncServiceFactory PerAccount { get; }
  public GoogleAccountMonitor Monitor { get; }
}
