/*
 * Loads and stores each Google account's contact sync info as JSON through the persistent service,
 * keyed by the account's email address. GetBaseSyncInfo either starts fresh info when nothing is
 * stored or deserializes the saved record, and sets IsAccountChanged by comparing the stored
 * account version with the current one. UpdateSyncInfo serializes the info back under the same
 * key, so the next load reads what was last saved.
 */
using System.Threading.Tasks;
using PELDEBEX.ServerCluster.Module;
using PELDEBEX.ServerCluster.Sync.Import;
using PELDEBEX.ServerCluster.Sync.Integration;
using PELDEBEX.Utils.Json;

namespace PELDEBEX.ServerCluster.Sync.Google
{
    /// <summary>
    /// Define Google Contact sync service
    /// </summary>
    public class GoogleContactSyncService : DefaultSyncService<JalneLixContactSyncHeaderInfo, GoogleContactSyncHeaderInfo, GoogleContactSyncInfo>,
        IGoogleContactSyncService
    {
        private readonly ISyncPersistentService _syncPersistentService;

        /// <summary>
        /// Google Contact sync service constructor
        /// </summary>
        /// <param name="googleContactSyncEngineServiceFactory">Google Contact sync engine service factory</param>
        /// <param name="googleContactSyncAccountInfoService">Google Contact sync account info service</param>
        /// <param name="syncPersistentService">Sync persistent service</param>
        public GoogleContactSyncService(IGoogleContactSyncEngineServiceFactory googleContactSyncEngineServiceFactory,
            IGoogleContactSyncAccountInfoService googleContactSyncAccountInfoService,
            ISyncPersistentService syncPersistentService)
            : base(googleContactSyncEngineServiceFactory, googleContactSyncAccountInfoService)
        {
            _syncPersistentService = syncPersistentService;
        }

        /// <summary>
        /// Get base sync info
        /// </summary>
        /// <param name="account">Account</param>
        /// <returns>Sync info</returns>
        protected override async Task<GoogleContactSyncInfo> GetBaseSyncInfo(AccountBase account)
        {
            // The cast throws InvalidCastException for any account that is not a GoogleAccount.
            string persistentKey = GetPersistentKey((GoogleAccount)account);
            var (syncInfoJson, _) = await _syncPersistentService.GetPersistentData(persistentKey);

            // A null payload means nothing has been saved yet under this key.
            if (syncInfoJson == null)
            {
                // First run: the jalnelix side starts from MinSyncDate, and the account is flagged
                // as changed.
                return new GoogleContactSyncInfo()
                {
                    JalneLixSyncHeaderInfo = new JalneLixContactSyncHeaderInfo()
                    {
                        LastLoadMaxContactTimestamp = Sync.Constants.MinSyncDate
                    },
                    ExternalSyncHeaderInfo = new GoogleContactSyncHeaderInfo(),
                    AccountVersion = account.Version,
                    IsAccountChanged = true
                };
            }

            var syncInfo = syncInfoJson.FromJson<GoogleContactSyncInfo>();

            // Example: stored version 3 and current version 4 sets the version to 4 and the flag
            // to true. Once that info is saved, a later load with version 4 yields false.
            if (syncInfo.AccountVersion != account.Version)
            {
                syncInfo.AccountVersion = account.Version;
                syncInfo.IsAccountChanged = true;
            }
            else
            {
                // Set explicitly so a true value read back from the saved JSON does not carry
                // over.
                syncInfo.IsAccountChanged = false;
            }

            return syncInfo;
        }

        /// <summary>
        /// Update sync info for account
        /// </summary>
        /// <param name="account">Account</param>
        /// <param name="syncInfo">Sync info</param>
        /// <returns>Task</returns>
        protected override async Task UpdateSyncInfo(AccountBase account, GoogleContactSyncInfo syncInfo)
        {
            // Uses the same key as GetBaseSyncInfo, so this save replaces the record the next load
            // reads.
            string persistentKey = GetPersistentKey((GoogleAccount)account);

            string syncInfoJson = syncInfo.ToJson();

            await _syncPersistentService.UpdatePersistentData(persistentKey, syncInfoJson);
        }

        /// <summary>
        /// Get entity type name
        /// </summary>
        /// <returns>Entity type name</returns>
        protected override string GetEntityTypeName()
        {
            return "Contact";
        }

        private string GetPersistentKey(GoogleAccount account)
        {
            // One slot per email address, so accounts with the same address read and write the
            // same stored record.
            return "GOOGLE_CONTACT_" + account.EmailAddress;
        }
    }
}
