/*
 * Answers, for a Google account, whether calendar sync is on and which add, update and delete
 * directions are allowed, by reading one flag per method from the account's calendar sync config.
 * Each method casts the account to GoogleAccount, so another account type throws, while a null
 * account or any missing Config or CalendarSyncConfig link yields false through the
 * null-conditional chain and `?? default`.
 */
using PELDEBEX.ServerCluster.Module;
using PELDEBEX.ServerCluster.Sync.Import;

namespace PELDEBEX.ServerCluster.Sync.Google
{
    public class GoogleCalendarSyncAccountInfoService : DefaultSyncAccountInfoService, IGoogleCalendarSyncAccountInfoService
    {
        public override bool IsEntitySyncEnabled(AccountBase account)
        {
            return ((GoogleAccount)account)?.Config?.CalendarSyncConfig?.IsEnabled ?? default;
        }
        /// <summary>
        /// The three external methods and the three JalneLix methods read separate flags, so each
        /// direction of each operation is switched on its own, independent of IsEnabled.
        /// </summary>
        public override bool IsEntityAddFromExternalEnabled(AccountBase account)
        {
            return ((GoogleAccount)account)?.Config?.CalendarSyncConfig?.IsSyncAddFromExternal ?? default;
        }
        public override bool IsEntityUpdateFromExternalEnabled(AccountBase account)
        {
            return ((GoogleAccount)account)?.Config?.CalendarSyncConfig?.IsSyncUpdateFromExternal ?? default;
        }
        public override bool IsEntityDeleteFromExternalEnabled(AccountBase account)
        {
            return ((GoogleAccount)account)?.Config?.CalendarSyncConfig?.IsSyncDeleteFromExternal ?? default;
        }
        public override bool IsEntityAddFromJalneLixEnabled(AccountBase account)
        {
            return ((GoogleAccount)account)?.Config?.CalendarSyncConfig?.IsSyncAddFromJalneLix ?? default;
        }
        public override bool IsEntityUpdateFromJalneLixEnabled(AccountBase account)
        {
            return ((GoogleAccount)account)?.Config?.CalendarSyncConfig?.IsSyncUpdateFromJalneLix ?? default;
        }
        public override bool IsEntityDeleteFromJalneLixEnabled(AccountBase account)
        {
            return ((GoogleAccount)account)?.Config?.CalendarSyncConfig?.IsSyncDeleteFromJalneLix ?? default;
        }
    }
}
