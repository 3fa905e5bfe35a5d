/*
 * Runs a background loop that, about once a minute, loads every account set up for Google sync and
 * starts a long-running contact sync task and a calendar sync task for each licensed, enabled
 * account. Start creates the worker thread that executes Run, and Stop aborts it and waits for it
 * to exit. The tracking dictionaries are shared between the loop thread and the task
 * continuations, and every access to them here is under the static lock. Before each task starts,
 * changed Google contacts or calendar events are pulled into the local DAO. Each task's
 * continuation records its finish time so that account is not restarted until its own interval has
 * passed.
 */
namespace PELDEBEX.ServerCluster.Sync.Google
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using global::Google.Apis.Calendar.v3.Data;
    using global::Google.Contacts;
    using log4net;
    using Spring.Context;
    using Spring.Context.Support;
    using PELDEBEX.Library.CommonLibrary;
    using PELDEBEX.ServerCluster.BinaryFile.Delegate;
    using PELDEBEX.ServerCluster.Email.Capture;
    using PELDEBEX.ServerCluster.License;
    using PELDEBEX.ServerCluster.Server;
    using PELDEBEX.ServerCluster.Server.Config;

    /// <summary>
    /// Keeps per-account state across passes of Run: an account sits in a running map only while
    /// its task is in flight, and in a time map once a task for it has finished at least once.
    /// </summary>
    public class GoogleSyncService : IGoogleSyncService
    {
        private static readonly ILog Logger = LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Static, so it is shared by every instance; it guards all six dictionaries, taken through
        /// TimedLock.Lock in a using block.
        /// </summary>
        private static readonly object lockObject = new object();
        /// <summary>
        /// Last account object seen per account id, written whenever a contact or calendar task is
        /// launched; it feeds the removed-account check and the contact timestamp comparison.
        /// </summary>
        private readonly IDictionary<Guid, Account> accountsMap;
        /// <summary>
        /// Contact syncs in flight; an entry is added before its task starts and removed by that
        /// task's continuation.
        /// </summary>
        private readonly IDictionary<Guid, ContactSync> contactRunning;
        /// <summary>
        /// UTC time the last contact task for an account ended, whether it succeeded or faulted.
        /// </summary>
        private readonly IDictionary<Guid, DateTime> contactSyncTime;
        private readonly IDictionary<Guid, CalendarSync> calendarRunning;
        /// <summary>
        /// Account object as of the last calendar launch, compared by timestamp while a calendar
        /// sync is running.
        /// </summary>
        private readonly IDictionary<Guid, Account> calendarAccountsMap;
        /// <summary>
        /// UTC time the last calendar task for an account ended, used the same way as the contact
        /// times.
        /// </summary>
        private readonly IDictionary<Guid, DateTime> calendarSyncTime;
        private Thread thread;
        /// <summary>
        /// Pause between passes of Run, and also after a failed pass.
        /// </summary>
        private readonly TimeSpan interval;

        public GoogleSyncService()
        {
            accountsMap = new Dictionary<Guid, Account>();
            contactRunning = new Dictionary<Guid, ContactSync>();
            contactSyncTime = new Dictionary<Guid, DateTime>();
            calendarRunning = new Dictionary<Guid, CalendarSync>();
            calendarAccountsMap = new Dictionary<Guid, Account>();
            calendarSyncTime = new Dictionary<Guid, DateTime>();
            interval = TimeSpan.FromMinutes(1);
        }

        public void Start()
        {
            // A background thread does not keep the process alive on shutdown.
            thread = new Thread(Run) { Name = "google_sync_service", IsBackground = true };
            thread.Start();
            Logger.Debug("Google syncing service started.");
        }

        public void Stop()
        {
            if (thread != null && thread.IsAlive)
            {
                // The abort surfaces in Run as ThreadAbortException, which Run catches and returns
                // from, so the Join below waits for that exit.
                thread.Abort();
                thread.Join();
            }
        }

        /// <summary>
        /// Run sync in loop
        /// </summary>
        public void Run()
        {
            // Services are resolved from this context on every pass rather than once.
            IApplicationContext context = ContextRegistry.GetContext();
            while (true)
            {
                try
                {
                    // find new created accounts
                    var accountService = context.GetObject<IAccountService>();
                    var fileTransferServer = context.GetObject<IFileTransferServer>("FileTransferServer");
                    var userSettingDao = (IUserSettingDao)context.GetObject("UserSettingDao");
                    var accounts = accountService.LoadAllGoogleSyncAccount();
                    // Accounts that were tracked but are no longer returned count as removed.
                    // Their running contact and calendar syncs are asked to stop and they are
                    // dropped from the tracking maps.
                    var removed = this.accountsMap.Keys.Where(old => accounts.All(e => e.Id != old)).ToList();
                    foreach (var old in removed)
                    {
                        using (TimedLock.Lock(lockObject))
                        {
                            ContactSync sync;
                            if (this.contactRunning.TryGetValue(old, out sync))
                                sync.StopSync();
                            this.contactRunning.Remove(old);
                            CalendarSync calendarSync;
                            if (this.calendarRunning.TryGetValue(old, out calendarSync))
                                calendarSync.StopSync();
                            this.calendarRunning.Remove(old);
                            this.calendarAccountsMap.Remove(old);
                            this.accountsMap.Remove(old);
                        }
                    }

                    // One settings DAO is built per pass and shared by every Google service
                    // created in that pass.
                    var appSettingDao = new LocalAppSettingsDao();

                    // sync contact
                    foreach (var account in accounts)
                    {
                        // Checked again in the calendar loop, so the license is loaded twice per
                        // account per pass.
                        if (!this.FeatureIsEnabled(account.UserId))
                            continue;

                        if (!account.ContactSyncConfig.IsEnabled)
                            continue;

                        var accountId = account.Id;
                        using (TimedLock.Lock(lockObject))
                        {
                            ContactSync sync;
                            // While a sync is in flight it is never started twice; a changed
                            // account timestamp only asks the running sync to stop. The restart
                            // happens in a later pass after the continuation clears the entry and
                            // the interval has elapsed.
                            if (this.contactRunning.TryGetValue(accountId, out sync))
                            {
                                if (this.accountsMap[accountId].Timestamp != account.Timestamp)
                                {
                                    sync.StopSync();
                                    this.accountsMap[accountId] = account;
                                }
                                continue;
                            }

                            DateTime lastfinished;
                            // Throttle on the last finish time. With Interval 15 and a finish at
                            // 10:00, a pass at 10:12 skips the account (12 < 15) and one at 10:15
                            // or later proceeds.
                            var found = this.contactSyncTime.TryGetValue(accountId, out lastfinished);
                            if (found)
                            {
                                var inter = TimeSpan.FromMinutes(account.Interval);
                                if (DateTime.UtcNow - lastfinished < inter)
                                    continue;
                            }
                        }

                        var accessToken = account.AccessToken;
                        var refreshToken = account.RefreshToken;
                        var userId = account.UserId;
                        var emailAddress = account.EmailAddress;
                        IGoogleContactService google = new GoogleContactService(appSettingDao, accessToken, refreshToken);
                        var gdao = context.GetObject<IGoogleContactDao>();

                        // store with the oldest modified time
                        var since = gdao.LoadLastUpdateTime(emailAddress);
                        // Google contacts changed since the newest stored update time are copied
                        // into the local store before the sync task runs.
                        var contacts = google.LoadAll(since);
                        foreach (var c in contacts)
                        {
                            var gc = GoogleContactSyncUtils.ContactToGoogleContact(c, null);
                            gc.EmailAddress = emailAddress;
                            gdao.SaveOrUpdate(gc);
                        }

                        var csync = new ContactSync(gdao, google);
                        csync.LoadConfig(account.ContactSyncConfig, userId, emailAddress);
                        using (TimedLock.Lock(lockObject))
                        {
                            this.accountsMap[accountId] = account;
                            // Registered before the task is started, so the continuation's Remove
                            // always follows this Add.
                            this.contactRunning.Add(account.Id, csync);
                            var task = new Task(csync.Sync, TaskCreationOptions.LongRunning);
                            // Without options the continuation runs on faulted tasks too, so a
                            // failed sync still records a finish time and waits a full interval
                            // before retrying.
                            task.ContinueWith(e =>
                            {
                                if (e.IsFaulted)
                                    GoogleSyncService.Logger.Error(string.Format("Syncing {0} has to terminated unexpectedly, will redo it in the next run.", accountId));
                                else
                                    GoogleSyncService.Logger.DebugFormat("Contact synchronization finished for {0}.", accountId);

                                // The continuation runs on another thread, hence the lock around
                                // the shared maps.
                                using (TimedLock.Lock(lockObject))
                                {
                                    this.contactSyncTime[accountId] = DateTime.UtcNow;
                                    this.contactRunning.Remove(accountId);
                                }
                            });
                            task.Start();
                        }
                    }

                    // sync calendar
                    foreach (var account in accounts)
                    {
                        if (!this.FeatureIsEnabled(account.UserId))
                            continue;

                        if (!account.CalendarSyncConfig.IsEnabled)
                            continue;

                        var accountId = account.Id;
                        using (TimedLock.Lock(lockObject))
                        {
                            CalendarSync sync;
                            // Same in-flight and timestamp handling as the contact loop, compared
                            // against calendarAccountsMap instead.
                            if (this.calendarRunning.TryGetValue(accountId, out sync))
                            {
                                if (this.calendarAccountsMap[accountId].Timestamp != account.Timestamp)
                                {
                                    sync.StopSync();
                                    this.calendarAccountsMap[accountId] = account;
                                }
                                continue;
                            }

                            DateTime lastfinished;
                            var found = this.calendarSyncTime.TryGetValue(accountId, out lastfinished);
                            if (found)
                            {
                                var inter = TimeSpan.FromMinutes(account.Interval);
                                if (DateTime.UtcNow - lastfinished < inter)
                                    continue;
                            }
                        }

                        var emailAddress = account.EmailAddress;
                        var userId = account.UserId;
                        IGoogleCalendarService google = new GoogleCalendarService(appSettingDao, account.AccessToken, account.RefreshToken);
                        var gdao = context.GetObject<IGoogleCalendarDao>();

                        // find the oldest modified time
                        var since = gdao.LoadLastUpdateTime(emailAddress);
                        var folders = account.CalendarSyncFolders;
                        // SingleOrDefault gives null when no folder is default but throws if
                        // several are. That exception reaches the outer catch and ends the whole
                        // pass.
                        var defaultFolder = folders.Where(e => e.IsDefault).Select(e => e.EntryId).SingleOrDefault();
                        // Taken from the first folder in the list, whether or not it is the
                        // default.
                        var defaultTimeZone = folders.Select(e => e.DefaultTimeZoneId).FirstOrDefault();
                        // Default-folder reminders, used below for recurring exceptions and passed
                        // to the sync task.
                        var reminders = folders.Where(e => e.IsDefault).Select(e => e.Reminders).SingleOrDefault();
                        foreach (var f in folders)
                        {
                            // Groups this folder's instance events under their series id; rebuilt
                            // for each folder.
                            var eventMap = new Dictionary<string, IList<Event>>();
                            var calendars = google.LoadAllEvents(f.EntryId, since);

                            // first store recurring events
                            foreach (var c in calendars)
                            {
                                // First pass: only instances of a recurring series
                                // (RecurringEventId set) are collected here.
                                if (c.RecurringEventId == null)
                                    continue;

                                var recurringId = c.RecurringEventId;
                                IList<Event> events;
                                var found = eventMap.TryGetValue(recurringId, out events);
                                if (found)
                                {
                                    events.Add(c);
                                }
                                else
                                {
                                    events = new List<Event>();
                                    events.Add(c);
                                    eventMap.Add(recurringId, events);
                                }
                            }

                            foreach (var c in calendars)
                            {
                                // Second pass: standalone events and series masters are converted
                                // and saved.
                                if (c.RecurringEventId != null)
                                    continue;

                                var gc = GoogleCalendarSyncUtils.CalendarToGoogleCalendar(c, emailAddress, f.Reminders, null);
                                gc.EmailAddress = emailAddress;
                                gc.GoogleCalendarId = f.EntryId;

                                IList<Event> events;
                                // A master whose own instances were also fetched gets them merged
                                // as exceptions.
                                var found = eventMap.TryGetValue(gc.GoogleId, out events);
                                if (found)
                                {
                                    // A deleted master skips the merge but its group is still
                                    // removed below, so its instances are not applied in the third
                                    // pass.
                                    if (!gc.IsDeleted)
                                    {
                                        var exceptGc = GoogleCalendarSyncUtils.AddNewException(gc, emailAddress, events, reminders);
                                        // Updated is nullable; Max yields null when every instance
                                        // lacks it, giving DateTime.MinValue. With instances
                                        // updated at 09:00 and 11:00, Modified becomes 11:00 in
                                        // UTC.
                                        var lastUpdate = events.Max(e => e.Updated).GetValueOrDefault(DateTime.MinValue);
                                        gc.Modified = lastUpdate.ToUniversalTime();
                                        gc.CalendarLong = exceptGc.CalendarLong;
                                    }

                                    eventMap.Remove(gc.GoogleId);
                                }
                                gdao.SaveOrUpdate(gc);
                            }

                            // store the rest of recurring events
                            foreach (var kvp in eventMap)
                            {
                                // Third pass: instances whose master was not in this fetch are
                                // merged into the stored master. If none is stored, those
                                // instances are not saved.
                                var gc = gdao.Load(emailAddress, kvp.Key);
                                if (gc != null)
                                {
                                    var events = kvp.Value;
                                    var exceptGc = GoogleCalendarSyncUtils.AddNewException(gc, emailAddress, events, reminders);
                                    var lastUpdate = events.Max(e => e.Updated).GetValueOrDefault(DateTime.MinValue);
                                    gc.CalendarLong = exceptGc.CalendarLong;
                                    // Unlike the second pass, this also sets the embedded
                                    // calendar's ModifiedOn to the same UTC time.
                                    gc.CalendarLong.Calendar.ModifiedOn = gc.Modified = lastUpdate.ToUniversalTime();
                                    gdao.SaveOrUpdate(gc);
                                }
                            }
                        }

                        var setting = userSettingDao.Get(userId, "enableMD5CheckOnImport");
                        // A missing setting leaves the check off.
                        var enableMD5Check = setting != null && setting.Value.EqualsIgnoreCase("yes");

                        var csync = new CalendarSync(gdao, google, fileTransferServer, defaultFolder, defaultTimeZone, reminders, enableMD5Check);
                        csync.LoadConfig(account.CalendarSyncConfig, userId, emailAddress, folders);
                        using (TimedLock.Lock(lockObject))
                        {
                            this.accountsMap[accountId] = account;
                            // Also written to accountsMap so an account with only calendar sync is
                            // still covered by the removed-account check.
                            this.calendarAccountsMap[accountId] = account;
                            this.calendarRunning.Add(account.Id, csync);
                            var task = new Task(csync.Sync, TaskCreationOptions.LongRunning);
                            task.ContinueWith(e =>
                            {
                                if (e.IsFaulted)
                                    GoogleSyncService.Logger.Error(string.Format("Syncing {0} has to terminated unexpectedly, will redo it in the next run.", emailAddress));
                                else
                                    GoogleSyncService.Logger.DebugFormat("Calendar synchronization finished for {0}.", emailAddress);

                                using (TimedLock.Lock(lockObject))
                                {
                                    // As with contacts, the finish time is recorded even when the
                                    // task faulted.
                                    this.calendarSyncTime[accountId] = DateTime.UtcNow;
                                    this.calendarRunning.Remove(accountId);
                                }
                            });
                            task.Start();
                        }
                    }

                    // Tasks launched in this pass keep running during the pause; they are not
                    // awaited.
                    Thread.Sleep(this.interval);
                }
                catch (ThreadAbortException e)
                {
                    // ResetAbort stops the runtime from rethrowing the abort at the end of the
                    // catch, so the return ends the thread normally.
                    Thread.ResetAbort();
                    GoogleSyncService.Logger.Error("Synchronization has been stopped.", e);
                    return;
                }
                catch (Exception ex)
                {
                    // Any other failure skips the rest of the pass; sleeping first keeps a
                    // persistent error from looping without pause.
                    GoogleSyncService.Logger.Error("Synchronization has error, will redo it in the next run", ex);
                    Thread.Sleep(this.interval);
                }
            }
        }

        /// <summary>
        /// Looks up the user's license through the context on each call.
        /// </summary>
        private bool FeatureIsEnabled(Guid userId)
        {
            IApplicationContext context = ContextRegistry.GetContext();
            var userLicenseDao = (IUserLicenseDao)context.GetObject("UserLicenseDao");
            var userLicense = userLicenseDao.LoadByUserId(userId);
            // A null license or client license here would throw and end the current pass through
            // the outer catch in Run.
            return userLicense.ClientLicense.ClientFeatureTypes.Contains(ClientFeatureType.GoogleContactCalendar);
        }
    }
}
