/*
 * Loads and stores the Google email sync state for each account as JSON through the persistent
 * data service, under a key built from the account's email address. Loading reports whether the
 * account changed since the state was saved by comparing the stored account version with the
 * current one. Saving serializes the whole state object back under the same key. Both paths cast
 * the account to GoogleAccount, so any other account type throws InvalidCastException.
 */
using System;
using System.Threading.Tasks;
using PELDEBEX.ServerCluster.Module;
using PELDEBEX.ServerCluster.Sync.Import;
using PELDEBEX.ServerCluster.Sync.Integration;
using PELDEBEX.Utils.Json;

namespace PELDEBEX.ServerCluster.Sync.Google
{
    public class GoogleEmailSyncService : DefaultSyncService<JalneLixEmailSyncHeaderInfo, GoogleEmailSyncHeaderInfo, GoogleEmailSyncInfo>,
        IGoogleEmailSyncService
    {
        private readonly ISyncPersistentService _syncPersistentService;
        
        public GoogleEmailSyncService(
            IGoogleEmailSyncEngineServiceFactory googleEmailSyncEngineServiceFactory,
            IGoogleEmailSyncAccountInfoService googleEmailSyncAccountInfoService,
            ISyncPersistentService syncPersistentService) : base(
            googleEmailSyncEngineServiceFactory,
            googleEmailSyncAccountInfoService)
        {
            _syncPersistentService = syncPersistentService;
        }

        protected override async Task<GoogleEmailSyncInfo> GetBaseSyncInfo(AccountBase account)
        {
            var id = GetSyncInfoId((GoogleAccount)account);
            var (json, _) = await _syncPersistentService.GetPersistentData(id);
            // With no stored state yet, the method starts from empty headers and marks the account
            // changed, so the first run treats it as new.
            if (json == null)
            {
                return new GoogleEmailSyncInfo
                {
                    JalneLixSyncHeaderInfo = new JalneLixEmailSyncHeaderInfo(),
                    ExternalSyncHeaderInfo = new GoogleEmailSyncHeaderInfo(),
                    AccountVersion = account.Version,
                    IsAccountChanged = true
                };
            }

            var data = JsonUtils.FromJson<GoogleEmailSyncInfo>(json);

            // Example: stored version 3 and account version 4 give IsAccountChanged true, and the
            // stored version moves to 4; the new version is only persisted once UpdateSyncInfo
            // runs.
            if (data.AccountVersion != account.Version)
            {
                data.AccountVersion = account.Version;
                data.IsAccountChanged = true;
            }
            else
            {
                data.IsAccountChanged = false;
            }

            return data;
        }

        protected override async Task UpdateSyncInfo(AccountBase account, GoogleEmailSyncInfo syncInfo)
        {
            var json = JsonUtils.ToJson(syncInfo);
            var id = GetSyncInfoId((GoogleAccount)account);
            await _syncPersistentService.UpdatePersistentData(id, json);
        }

        protected override string GetEntityTypeName() => "Google.Email";

        private string GetSyncInfoId(GoogleAccount e) =>
            $"{e.EmailAddress} Sync Info";

    }
}
