/*
 * Loads and saves the per-account calendar sync state for Google accounts as JSON, stored under a
 * key built from the account's email address, for the generic sync base class. GetBaseSyncInfo
 * returns the stored state, or a fresh one when nothing is stored. It also compares the stored
 * account version with the current one to set IsAccountChanged. UpdateSyncInfo writes the state
 * back under the same key.
 */
using System.Threading.Tasks;
using PELDEBEX.ServerCluster.Module;
using PELDEBEX.ServerCluster.Sync.Import;
using PELDEBEX.ServerCluster.Sync.Integration;
using PELDEBEX.Utils.Json;

namespace PELDEBEX.ServerCluster.Sync.Google
{
    public class GoogleCalendarSyncService : DefaultSyncService<JalneLixCalendarSyncHeaderInfo,
        GoogleCalendarSyncHeaderInfo,
        GoogleCalendarSyncInfo>,
        IGoogleCalendarSyncService
    {
        private readonly ISyncPersistentService _syncPersistentService;

        public GoogleCalendarSyncService(IGoogleCalendarSyncEngineServiceFactory googleCalendarSyncEngineServiceFactory,
            IGoogleCalendarSyncAccountInfoService googleCalendarSyncAccountInfoService,
            ISyncPersistentService syncPersistentService) : base(googleCalendarSyncEngineServiceFactory,
            googleCalendarSyncAccountInfoService)
        {
            _syncPersistentService = syncPersistentService;
        }

        protected override async Task<GoogleCalendarSyncInfo> GetBaseSyncInfo(AccountBase account)
        {
            var persistentKey = GetGoogleAccountSyncInfoKey((GoogleAccount) account);

            var persistentData =
                await _syncPersistentService.GetPersistentData(persistentKey);

            // Item1 holds the stored JSON. Null means no saved state, so the sync starts from the
            // minimum sync date with the account marked as changed.
            if (persistentData.Item1 == null)
            {
                return new GoogleCalendarSyncInfo
                {
                    JalneLixSyncHeaderInfo = new JalneLixCalendarSyncHeaderInfo
                    {
                        LastLoadMaxCalendarTimestamp = Constants.MinSyncDate
                    },
                    ExternalSyncHeaderInfo = new GoogleCalendarSyncHeaderInfo(),
                    AccountVersion = account.Version,
                    IsAccountChanged = true
                };
            }

            var syncInfo = JsonUtils.FromJson<GoogleCalendarSyncInfo>(persistentData.Item1);

            // A version mismatch, for example stored 3 against current 4, records 4 and sets the
            // changed flag; equal versions clear it.
            if (syncInfo.AccountVersion != account.Version)
            {
                syncInfo.AccountVersion = account.Version;
                syncInfo.IsAccountChanged = true;
            }
            else
            {
                syncInfo.IsAccountChanged = false;
            }

            return syncInfo;
        }

        protected override async Task UpdateSyncInfo(AccountBase account, GoogleCalendarSyncInfo syncInfo)
        {
            await _syncPersistentService.UpdatePersistentData(
                GetGoogleAccountSyncInfoKey((GoogleAccount) account),
                JsonUtils.ToJson(syncInfo));
        }

        protected override string GetEntityTypeName()
        {
            return Constants.CalendarTypeName;
        }

        private string GetGoogleAccountSyncInfoKey(GoogleAccount e)
        {
            // Loading and saving both use this key, so changing its format loses access to state
            // that is already stored.
            return $"google_{e.EmailAddress}_sync_info";
        }
    }
}
