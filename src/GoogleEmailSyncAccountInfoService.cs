using PELDEBEX.ServerCluster.Module;
using PELDEBEX.ServerCluster.Sync.Import;

namespace PELDEBEX.ServerCluster.Sync.Google
{
    /// <summary>
    /// Define Email sync account info service
    /// </summary>
    public class GoogleEmailSyncAccountInfoService : DefaultSyncAccountInfoService,
        IGoogleEmailSyncAccountInfoService
    {
        /// <summary>
        /// Is entity sync currently enabled for account
        /// </summary>
        /// <param name="account">Account</param>
        /// <returns>Sync enabled</returns>
        public override bool IsEntitySyncEnabled(AccountBase account)
        {
            // A null account or a missing config chain yields false, which disables email sync.
            var googleAccount = (GoogleAccount)account;

            return googleAccount?.Config?.EmailSyncConfig?.IsEnabled ?? false;
        }

        /// <summary>
        /// Is entity add sync currently enabled to export from external system to jalnelix
        /// </summary>
        /// <param name="account">Account</param>
        /// <returns>Entity add from external enabled</returns>
        public override bool IsEntityAddFromExternalEnabled(AccountBase account)
        {
            // Mail import is one way and add-only: new messages are imported, while updates and
            // deletions from the mailbox are never applied.
            return true;
        }

        /// <summary>
        /// Is entity update sync currently enabled to export from external system to jalnelix
        /// </summary>
        /// <param name="account">Account</param>
        /// <returns>Entity update from external enabled</returns>
        public override bool IsEntityUpdateFromExternalEnabled(AccountBase account)
        {
            // Once a message has been imported it is never refreshed from the mailbox.
            return false;
        }

        /// <summary>
        /// Is entity delete sync currently enabled to export from external system to jalnelix
        /// </summary>
        /// <param name="account">Account</param>
        /// <returns>Entity delete from external enabled</returns>
        public override bool IsEntityDeleteFromExternalEnabled(AccountBase account)
        {
            return false;
        }

        /// <summary>
        /// Is entity add sync currently enabled to import from jalnelix to external system
        /// </summary>
        /// <param name="account">Account</param>
        /// <returns>Entity add from jalnelix enabled</returns>
        public override bool IsEntityAddFromJalneLixEnabled(AccountBase account)
        {
            // No direction from the records platform to the mailbox is enabled for email.
            return false;
        }

        /// <summary>
        /// Is entity update sync currently enabled to import from jalnelix to external system
        /// </summary>
        /// <param name="account">Account</param>
        /// <returns>Entity update from jalnelix enabled</returns>
        public override bool IsEntityUpdateFromJalneLixEnabled(AccountBase account)
        {
            return false;
        }

        /// <summary>
        /// Is entity delete sync currently enabled to import from jalnelix to external system
        /// </summary>
        /// <param name="account">Account</param>
        /// <returns>Entity delete from jalnelix enabled</returns>
        public override bool IsEntityDeleteFromJalneLixEnabled(AccountBase account)
        {
            return false;
        }
    }
}
