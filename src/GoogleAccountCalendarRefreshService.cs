/*
 * Runs a Google account's calendar sync as an account component at fixed index 101, with auto-sync
 * following the account's own AutoSync flag. Sync is the override through which the base class
 * does the work, and it passes the base's Account, the progress reporter and the cancellation
 * token straight to the calendar sync service.
 */
using System.Threading;
using System.Threading.Tasks;
using PELDEBEX.ServerCluster.Module;
using PELDEBEX.ServerCluster.Sync.Import;
using PELDEBEX.ServerCluster.Sync.Integration;
using PELDEBEX.Utils.Common;

namespace PELDEBEX.ServerCluster.Sync.Google
{
    public class GoogleAccountCalendarRefreshService :DefaultAccountAsyncComponentService,
        IGoogleAccountCalendarRefreshService
    {
        private GoogleAccount _googleAccount;
        private IGoogleCalendarSyncService _googleCalendarSyncService;

        public GoogleAccountCalendarRefreshService(GoogleAccount googleAccount, IGoogleCalendarSyncService googleCalendarSyncService) : base(googleAccount)
        {
            _googleAccount = googleAccount;
            _googleCalendarSyncService = googleCalendarSyncService;
        }

        public override int Index => 101;

        public override bool AutoSync => _googleAccount.AutoSync;

        protected override Task Sync(IExtendProgress<AsyncRequestProgress> progress, CancellationToken token)
        {
            return _googleCalendarSyncService.Sync(Account, progress, token);
        }
    }
}
