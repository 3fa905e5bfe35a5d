/*
 * Runs sync for one Google account, starting a sync whenever the Google event service raises a
 * calendar or email event. Everything else comes from DefaultAccountSyncService with the shared
 * component services.
 */
using PELDEBEX.ServerCluster.Module;
using PELDEBEX.ServerCluster.Sync.Import;
using PELDEBEX.ServerCluster.Sync.Integration;
using PELDEBEX.ServerCluster.Sync.Google.Auth;

namespace PELDEBEX.ServerCluster.Sync.Google
{
    public class GoogleAccountSyncService : DefaultAccountSyncService, IGoogleAccountSyncService
    {
        public GoogleAccountSyncService(GoogleAccount account,
            IReadOnlyList<IDefaultAccountComponentService> googleAccountCommonComponentServices,
            ISyncAccountProgressService syncAccountProgressService,
            ISyncAccountEventService syncAccountEventService,
            IGoogleAccountEventService googleAccountEventService) 
            : base(account, googleAccountCommonComponentServices, syncAccountProgressService, syncAccountEventService)
        {
            // Both handlers are attached in the constructor, so events can start syncs as soon as
            // the object exists.
            googleAccountEventService.CalendarSyncEvent += GoogleAccountEventService_GoogleCalendarSyncEvent;
            googleAccountEventService.EmailSyncEvent += GoogleAccountEventService_EmailSyncEvent;
        }

        private void GoogleAccountEventService_GoogleCalendarSyncEvent()
        {
            // The text passed to StartSync names the event that triggered this sync.
            StartSync("Google Calendar Update Event.");
        }

        private void GoogleAccountEventService_EmailSyncEvent()
        {
            StartSync("Google Email Pull Event.");
        }
    }
}
