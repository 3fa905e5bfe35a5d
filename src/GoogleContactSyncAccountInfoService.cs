/*
 * Answers the contact sync switches for an account by reading flags from its Google contact sync
 * config. Each check casts the account to GoogleAccount and walks Config and ContactSyncConfig
 * with null-conditional access. So a non-Google account, or any missing link in that chain, yields
 * false and leaves that sync direction off.
 */
using PELDEBEX.ServerCluster.Module;
using PELDEBEX.ServerCluster.Sync.Import;

namespace PELDEBEX.ServerCluster.Sync.Google
{
    public class GoogleContactSyncAccountInfoService : DefaultSyncAccountInfoService, IGoogleContactSyncAccountInfoService
    {
        public override bool IsEntitySyncEnabled(AccountBase account)
        {
            // For example, passing an account that is not a GoogleAccount makes the cast null, and
            // ?? turns the result into false.
            return (account as GoogleAccount)?.Config?.ContactSyncConfig?.IsEnabled ?? false;
        }

        public override bool IsEntityAddFromExternalEnabled(AccountBase account)
        {
            return (account as GoogleAccount)?.Config?.ContactSyncConfig?.IsSyncAddFromExternal ?? false;
        }

        public override bool IsEntityUpdateFromExternalEnabled(AccountBase account)
        {
            return (account as GoogleAccount)?.Config?.ContactSyncConfig?.IsSyncUpdateFromExternal ?? false;
        }

        public override bool IsEntityDeleteFromExternalEnabled(AccountBase account)
        {
            return (account as GoogleAccount)?.Config?.ContactSyncConfig?.IsSyncDeleteFromExternal ?? false;
        }

        /// <summary>
        /// These three checks read the JalneLix add, update and delete flags, in the same way as
        /// the external flags above.
        /// </summary>
        public override bool IsEntityAddFromJalneLixEnabled(AccountBase account)
        {
            return (account as GoogleAccount)?.Config?.ContactSyncConfig?.IsSyncAddFromJalneLix ?? false;
        }

        public override bool IsEntityUpdateFromJalneLixEnabled(AccountBase account)
        {
            return (account as GoogleAccount)?.Config?.ContactSyncConfig?.IsSyncUpdateFromJalneLix ?? false;
        }

        public override bool IsEntityDeleteFromJalneLixEnabled(AccountBase account)
        {
            return (account as GoogleAccount)?.Config?.ContactSyncConfig?.IsSyncDeleteFromJalneLix ?? false;
        }
    }
}
