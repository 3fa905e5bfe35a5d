/*
 * Builds the back end's services once, each by constructor, and keeps every one in a get-only
 * property. The order of the constructor's steps matters because each service is created after the
 * ones it takes. So Tokens follows Accounts and GoogleAuth, the three sync services follow the API
 * services and Clock, ComponentFactory follows all three sync services, and Monitor comes last.
 * Several instances go to more than one consumer, so any state they hold is shared: Throttling,
 * Store, Clock, each sync's account info service, calendarStates and Files. Nothing is started
 * here; the caller starts Monitor.
 */
using System.Net.Http;
using Microsoft.Extensions.DependencyInjection;
using PELDEBEX.ServerCluster.BinaryFile.Delegate;
using PELDEBEX.ServerCluster.License;
using PELDEBEX.ServerCluster.Server.Config;
using PELDEBEX.ServerCluster.Sync.Google.Auth;
using PELDEBEX.ServerCluster.Sync.Integration;
using PELDEBEX.Utils.Common;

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

    // Google APIs (the Calendar and People calls spaced per token by the throttling decorators)
    GoogleAuth = new GoogleAuthInfoService();
    // Needs Accounts and GoogleAuth already assigned; above them it would receive null, since
    // unassigned get-only properties are still null.
    Tokens = new GoogleAccountTokenProviderFactory(Accounts, GoogleAuth);
    // One instance goes to both throttling decorators below, so Calendar and People calls go
    // through the same throttling state.
    Throttling = new ThrottlingService<Guid>();
    // The client secret is read from GoogleAuth once, here, when the composition is built.
    Encrypt = new EncryptService(GoogleAuth.GetGoogleAuthClientSecret());
    // A separate service container exists only to produce an IHttpClientFactory, and only the
    // contact API service receives it.
    HttpClients = new ServiceCollection().AddHttpClient().BuildServiceProvider().GetRequiredService<IHttpClientFactory>();
    // The raw calendar service is kept nowhere else, so every call made through CalendarApi passes
    // the decorator.
    CalendarApi = new GoogleCalendarApiThrottlingDecorator(new GoogleCalendarApiService(Tokens, GoogleAuth), Throttling);
    ContactApi = new GoogleContactApiThrottlingDecorator(new GoogleContactApiService(Tokens, HttpClients, GoogleAuth), Throttling);
    // Mail calls have no throttling decorator; this raw service is shared by mail sync and
    // EmailSend.
    EmailApi = new GoogleEmailApiService(Tokens, GoogleAuth);
    Subscriptions = new GoogleSubscriptionService(new GoogleSubscriptionApiService(Tokens, GoogleAuth, Encrypt));
    AccountInfo = new GoogleAccountInfoService(new GoogleAccountInfoApiService(GoogleAuth));
    // Clock must exist before the header and entity services of the three engines, which all take
    // it.
    Clock = new SystemDateTime();

    // Contacts: the product's contacts, and their sync with Google through the engine
    Contacts = new ContactSyncService();
    // The same account info instance goes to the engine factory and to the sync service.
    var contactInfo = new GoogleContactSyncAccountInfoService();
    ContactSync = new GoogleContactSyncService(new GoogleContactSyncEngineServiceFactory(contactInfo,
      new GoogleContactSyncExternalHeaderService(ContactApi, Clock), new GoogleContactSyncExternalEntityService(ContactApi, Clock),
      new GoogleContactSyncJalneLixHeaderService(Contacts), new GoogleContactSyncJalneLixEntityService(Contacts),
      new GoogleContactSyncEntityStateService(new GoogleContactSyncEntityStateDao())), contactInfo, Store);

    // Calendar: the product's calendar and stored files, and their sync with Google through the engine
    Calendars = new CalendarSyncService();
    // Files serves the calendar JalneLix entity service and the engine factory.
    Files = new FileTransferServer();
    CalendarDeletedItems = new GoogleAccountCalendarDeleteItemService();
    var calendarInfo = new GoogleCalendarSyncAccountInfoService();
    // One instance shared by the engine factory, both external calendar services and the JalneLix
    // entity service, so all four work through it.
    var calendarStates = new GoogleCalendarSyncEntityStateService(new GoogleCalendarSyncEntityStateDao());
    CalendarSync = new GoogleCalendarSyncService(new GoogleCalendarSyncEngineServiceFactory(calendarInfo,
      new GoogleCalendarSyncExternalHeaderService(CalendarApi, calendarStates, Clock), new GoogleCalendarSyncExternalEntityService(CalendarApi, Calendars, calendarStates, Clock),
      new GoogleCalendarSyncJalneLixHeaderService(Calendars), new GoogleCalendarSyncJalneLixEntityService(Calendars, calendarStates, Files),
      calendarStates, CalendarDeletedItems, Files), calendarInfo, Store);

    // Push channels, the notification hub and the per-account components (the sync services above)
    JalneLixInfo = new GoogleJalneLixInfoService();
    // The hub gets its own new LocalAppSettingsDao.
    Hub = new GoogleJalneLixSubscriptionService(JalneLixInfo, new LocalAppSettingsDao());
    TempFolders = new GoogleSyncTempFolderService();

    // Mail: Gmail imported into the product's pick-up folder through the engine, and sending through Gmail
    Mail = new EmailSyncService();
    var mailInfo = new GoogleEmailSyncAccountInfoService();
    EmailSync = new GoogleEmailSyncService(new GoogleEmailSyncEngineServiceFactory(mailInfo,
      new GoogleEmailSyncExternalHeaderService(EmailApi, Clock), new GoogleEmailSyncExternalEntityService(EmailApi, TempFolders, Clock),
      new GoogleEmailSyncJalneLixHeaderService(), new GoogleEmailSyncJalneLixEntityService(),
      new GoogleEmailSyncEntityStateService(new GoogleEmailSyncEntityStateDao()), Mail), mailInfo, Store);
    EmailSend = new GoogleEmailSendService(EmailApi);

    // Must come after ContactSync, CalendarSync, EmailSync, Hub and TempFolders, which it takes.
    ComponentFactory = new GoogleAccountComponentServiceFactory(Store, Subscriptions, Hub, ContactSync, CalendarSync, EmailSync, TempFolders, AccountEvents, JalneLixInfo);

    // Per account: the licence decides whose accounts get their services
    PerAccount = new GoogleAccountSyncServiceFactory(ComponentFactory, Progress, AccountEvents, EmailSend, MailEvents, AccountInfo, Licences);
    // Built last from Accounts and PerAccount; Program.Main calls Start on it after the
    // constructor returns.
    Monitor = new GoogleAccountMonitor(Accounts, PerAccount);
  }

  /// <summary>
  /// Each property is set once in the constructor and has no setter, so tests and Program read the
  /// very instances wired above.
  /// </summary>
  public SyncAccountService Accounts { get; }
  public SyncAccountProgressServiceFactory Progress { get; }
  public SyncAccountEventService AccountEvents { get; }
  public EmailSyncEventService MailEvents { get; }
  public SyncPersistentService Store { get; }
  public IUserLicenseService Licences { get; }

  public IGoogleAuthInfoService GoogleAuth { get; }
  public IGoogleAccountTokenProviderFactory Tokens { get; }
  public IThrottlingService<Guid> Throttling { get; }
  public IEncryptService Encrypt { get; }
  public IHttpClientFactory HttpClients { get; }
  public IGoogleCalendarApiService CalendarApi { get; }
  public IGoogleContactApiService ContactApi { get; }
  public IGoogleEmailApiService EmailApi { get; }
  public IGoogleSubscriptionService Subscriptions { get; }
  public IGoogleAccountInfoService AccountInfo { get; }
  public IDateTime Clock { get; }
  public IContactSyncService Contacts { get; }
  public IGoogleContactSyncService ContactSync { get; }
  public IGoogleEmailSendService EmailSend { get; }
  public ICalendarSyncService Calendars { get; }
  public IFileTransferServer Files { get; }
  public IGoogleAccountCalendarDeleteItemService CalendarDeletedItems { get; }
  public IGoogleCalendarSyncService CalendarSync { get; }
  public IEmailSyncService Mail { get; }
  public IGoogleEmailSyncService EmailSync { get; }
  public IGoogleJalneLixInfoService JalneLixInfo { get; }
  public IGoogleJalneLixSubscriptionService Hub { get; }
  public IGoogleSyncTempFolderService TempFolders { get; }
  public IGoogleAccountComponentServiceFactory ComponentFactory { get; }
  public GoogleAccountSyncServiceFactory PerAccount { get; }
  public GoogleAccountMonitor Monitor { get; }
}
