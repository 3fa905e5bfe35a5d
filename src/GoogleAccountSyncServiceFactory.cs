/*
 * Keeps one started sync service and one mail send service for each Google account, keyed by
 * account Id, and reconciles them with the account list it is given. RefreshGoogleAccount first
 * drops accounts whose owner's license lacks the notification feature. Then, holding a one-slot
 * semaphore, it stops and removes containers for accounts no longer listed, and creates or
 * rebuilds containers whose stored Version differs from the account's. CreateSyncService assembles
 * seven component services, sharing a single account event service among them, and starts the sync
 * service before returning it. A failure on one account is logged without affecting the others.
 */
using Microsoft.Extensions.Logging;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Threading;
using System.Reflection;

using System;
using PELDEBEX.ServerCluster.License;
using PELDEBEX.ServerCluster.Module;
using PELDEBEX.ServerCluster.Sync.Import;
using PELDEBEX.Utils.Common;

using System.Linq;

#nullable disable
namespace PELDEBEX.ServerCluster.Sync.Google;


public class GoogleAccountSyncServiceFactory : IGoogleAccountSyncServiceFactory
{
  private IGoogleAccountComponentServiceFactory _googleAccountComponentServiceFactory;
  private Integration.ISyncAccountProgressServiceFactory _syncAccountProgressServiceFactory;
  private Integration.ISyncAccountEventService _syncAccountEventService;
  private IGoogleEmailSendService _googleEmailSendService;
  private Integration.IEmailSyncEventService _emailSyncEventService;
  private IGoogleAccountInfoService _googleAccountInfoService;
  private License.IUserLicenseService _userLicenseService;
  /// <summary>
  /// Maps account Id to its running services; it is read and changed only while _lock is held.
  /// </summary>
  private readonly IDictionary<Guid, GoogleAccountSyncServiceFactory.ServicesContainer> _servicesContainers;
  private static readonly ILogger Logger = AppLogger.CreateLogger(MethodBase.GetCurrentMethod()?.DeclaringType);
  /// <summary>
  /// Allows one reconciliation at a time, so overlapping calls cannot stop or replace the same
  /// container twice.
  /// </summary>
  private readonly SemaphoreSlim _lock = new SemaphoreSlim(1, 1);

  public GoogleAccountSyncServiceFactory
  (
    IGoogleAccountComponentServiceFactory googleAccountComponentServiceFactory,
    Integration.ISyncAccountProgressServiceFactory syncAccountProgressServiceFactory,
    Integration.ISyncAccountEventService syncAccountEventService, 
    IGoogleEmailSendService googleEmailSendService,
    Integration.IEmailSyncEventService emailSyncEventService,
    IGoogleAccountInfoService googleAccountInfoService, 
    License.IUserLicenseService userLicenseService
  )
  {
    this._googleAccountComponentServiceFactory = googleAccountComponentServiceFactory;
    this._syncAccountProgressServiceFactory = syncAccountProgressServiceFactory;
    this._syncAccountEventService = syncAccountEventService;
    this._googleEmailSendService = googleEmailSendService;
    this._emailSyncEventService = emailSyncEventService;
    this._googleAccountInfoService = googleAccountInfoService;
    this._userLicenseService = userLicenseService;
    this._servicesContainers = new Dictionary<Guid, GoogleAccountSyncServiceFactory.ServicesContainer>();
  }

  public async Task RefreshGoogleAccount(IList<GoogleAccount> accounts)
  {
    // A null list is treated as empty, which stops and removes every running container.
    if (accounts == null)
      accounts = new List<GoogleAccount>();
    IDictionary<Guid, GoogleAccount> accountById = new Dictionary<Guid, GoogleAccount>();
    foreach (GoogleAccount account in accounts)
    {
      // License lookups happen outside the lock and outside any try. A failing lookup, or a
      // duplicate account Id that makes Add throw, ends the whole call before any container
      // changes.
      if (this.IsNotificationFeatureEnabled((Guid) account.OwnerId))
        accountById.Add(account.Id, account);
      else
        continue;
    }
    AsyncTimedLock lockObject = await AsyncTimedLock.LockAsync(this._lock);
    try
    {
      // Keys are copied with ToList because removing entries while enumerating the live key
      // collection would throw.
      foreach (Guid key in this._servicesContainers.Keys.ToList<Guid>())
      {
        if (!accountById.ContainsKey(key))
        {
          GoogleAccountSyncServiceFactory.ServicesContainer servicesContainer = this._servicesContainers[key];
          // The sync service is waited on until it fully stops, and only then is its mail sender
          // disposed and the entry dropped.
          servicesContainer.SyncService.Stop().Wait();
          servicesContainer.MailSendService.Dispose();
          this._servicesContainers.Remove(key);
        }
      }
      foreach (GoogleAccount account in accountById.Values)
      {
        try
        {
          // Current folders are fetched with the refresh token on every pass, even for accounts
          // whose container is kept. A duplicate folder Id makes ToDictionary throw, which the
          // per-account catch logs.
          Dictionary<string, GoogleCalendarFolder> googleCalendarFolders = (await this._googleAccountInfoService.LoadAllCalendarFolders(account.Token.RefreshToken)).ToDictionary<GoogleCalendarFolder, string, GoogleCalendarFolder>(_ => _.Id, _ => _);
          // Reminders and the default time zone are copied onto configured sync folders that still
          // exist in the fetched list; configured folders missing from it keep their old values.
          foreach (GoogleCalendarFolder calendarSyncFolder in account.Config.CalendarSyncFolders)
          {
            GoogleCalendarFolder googleCalendarFolder;
            if (googleCalendarFolders.TryGetValue(calendarSyncFolder.Id, out googleCalendarFolder))
            {
              calendarSyncFolder.Reminders = googleCalendarFolder.Reminders;
              calendarSyncFolder.DefaultTimeZoneId = googleCalendarFolder.DefaultTimeZoneId;
            }
          }
          GoogleAccountSyncServiceFactory.ServicesContainer servicesContainer;
          if (this._servicesContainers.TryGetValue(account.Id, out servicesContainer))
          {
            // Example: a stored Version of 3 with an account Version of 3 keeps the running
            // container. An account Version of 4 stops and removes it, then builds a new one.
            if (servicesContainer.Version == account.Version)
              continue;
            servicesContainer.SyncService.Stop().Wait();
            servicesContainer.MailSendService.Dispose();
            this._servicesContainers.Remove(account.Id);
          }
          // If building fails from here on, the old container is already gone, so the account runs
          // without services until a later pass succeeds.
          GoogleAccountSyncServiceFactory.ServicesContainer newContainer = new GoogleAccountSyncServiceFactory.ServicesContainer();
          newContainer.Version = account.Version;
          // CreateSyncService already starts the service. If building the mail sender then throws,
          // the started sync service is stopped, as it is not stored.
          newContainer.SyncService = this.CreateSyncService(account);
          try
          {
            newContainer.MailSendService = this.CreateMailSendService(account);
          }
          catch
          {
            newContainer.SyncService.Stop().Wait();
            throw;
          }
          servicesContainer = newContainer;
          // The container is stored only after both services exist, so every stored entry can
          // later be stopped and disposed.
          this._servicesContainers[account.Id] = servicesContainer;
        }
        catch (Exception ex)
        {
          // The account is logged and skipped; the remaining accounts are still processed.
          GoogleAccountSyncServiceFactory.Logger.LogError(ex, "Error monitoring google account. email={email}, id={id}", account.EmailAddress, account.Id);
        }
      }
    }
    finally
    {
      // Releases the semaphore even when an exception escapes the loop.
      lockObject.Dispose();
    }
  }

  /// <summary>
  /// Builds the subscription components before the JalneLix ones, which wrap them, and gives the
  /// same accountEventService to both JalneLix components and to the sync service. The sync service
  /// is already started on return, so a caller that discards it has to stop it.
  /// </summary>
  private IGoogleAccountSyncService CreateSyncService(GoogleAccount googleAccount)
  {
    GoogleAccountEventService accountEventService = new GoogleAccountEventService();
    IGoogleAccountCalendarSubscriptionService calendarSubscriptionService = this._googleAccountComponentServiceFactory.CreateGoogleAccountCalendarSubscriptionService(googleAccount);
    IGoogleAccountEmailSubscriptionService emailSubscriptionService = this._googleAccountComponentServiceFactory.CreateGoogleAccountEmailSubscriptionService(googleAccount);
    IGoogleAccountCalendarJalneLixSubscriptionService calendarJalneLixSubscriptionService = this._googleAccountComponentServiceFactory.CreateGoogleAccountCalendarJalneLixSubscriptionService(googleAccount, calendarSubscriptionService, accountEventService);
    IGoogleAccountEmailJalneLixSubscriptionService emailJalneLixSubscriptionService = this._googleAccountComponentServiceFactory.CreateGoogleAccountEmailJalneLixSubscriptionService(googleAccount, emailSubscriptionService, accountEventService);
    IGoogleAccountContactRefreshService contactRefreshService = this._googleAccountComponentServiceFactory.CreateGoogleAccountContactRefreshService(googleAccount);
    IGoogleAccountCalendarRefreshService calendarRefreshService = this._googleAccountComponentServiceFactory.CreateGoogleAccountCalendarRefreshService(googleAccount);
    IGoogleAccountEmailRefreshService emailRefreshService = this._googleAccountComponentServiceFactory.CreateGoogleAccountEmailRefreshService(googleAccount);
    Integration.ISyncAccountProgressService accountProgressService = this._syncAccountProgressServiceFactory.Get(googleAccount.Id);
    List<IDefaultAccountComponentService> componentServiceList = new List<IDefaultAccountComponentService>();
    componentServiceList.Add(calendarSubscriptionService);
    componentServiceList.Add(emailSubscriptionService);
    componentServiceList.Add(calendarJalneLixSubscriptionService);
    componentServiceList.Add(emailJalneLixSubscriptionService);
    componentServiceList.Add(contactRefreshService);
    componentServiceList.Add(calendarRefreshService);
    componentServiceList.Add(emailRefreshService);
    GoogleAccountSyncService syncService = new GoogleAccountSyncService(googleAccount, componentServiceList, accountProgressService, this._syncAccountEventService, accountEventService);
    syncService.Start().Wait();
    return syncService;
  }

  private IGoogleAccountEmailSendService CreateMailSendService(GoogleAccount googleAccount)
  {
    GoogleAccountEmailSendService emailSendService = new GoogleAccountEmailSendService(googleAccount, this._emailSyncEventService, this._googleEmailSendService);
    // Init runs before the sender is returned. If Init throws, the exception leaves
    // CreateMailSendService, and RefreshGoogleAccount then stops the newly built sync service.
    emailSendService.Init();
    return emailSendService;
  }

  private bool IsNotificationFeatureEnabled(Guid userId)
  {
    // Returns true only when the owner's client license lists
    // ClientFeatureType.JalneLixwNotifications; accounts that fail this check never get services.
    return this._userLicenseService.LoadByUserId(userId).ClientLicense.ClientFeatureTypes.Contains(ClientFeatureType.JalneLixwNotifications);
  }

  private class ServicesContainer
  {
    /// <summary>
    /// The account Version these services were built from; a mismatch triggers a rebuild.
    /// </summary>
    public int Version { get; set; }

    public IGoogleAccountSyncService SyncService { get; set; }

    public IGoogleAccountEmailSendService MailSendService { get; set; }
  }
}
