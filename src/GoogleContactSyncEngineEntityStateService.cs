using System;
using PELDEBEX.ServerCluster.Module;
using PELDEBEX.ServerCluster.Sync.Import;
using PELDEBEX.ServerCluster.Sync.Integration;

namespace PELDEBEX.ServerCluster.Sync.Google
{
    /// <summary>
    /// Define Contact sync entity state service
    /// </summary>
    public class GoogleContactSyncEngineEntityStateService : DefaultSyncEngineEntityStateService<Guid, JalneLixContactHeader, string, GoogleContactHeader, GoogleContactSyncEntityState, JalneLixContactSyncHeaderInfo, GoogleContactSyncHeaderInfo, GoogleContactSyncInfo>,
        IGoogleContactSyncEngineEntityStateService
    {
        /// <summary>
        /// Google Auth account instance
        /// </summary>
        private GoogleAccount GoogleAccount => (GoogleAccount)Account;

        /// <summary>
        /// Contact sync engine entity state service constructor
        /// </summary>
        /// <param name="syncEntityStateService">Sync entity state service</param>
        public GoogleContactSyncEngineEntityStateService(IGoogleContactSyncEntityStateService syncEntityStateService) : base(syncEntityStateService)
        {
        }

        /// <summary>
        /// Create new sync entity state for current sync run
        /// </summary>
        /// <returns>Sync entity state</returns>
        public override GoogleContactSyncEntityState CreateNewSyncEntityState()
        {
            // The base class builds the state, and here it is tagged with the mailbox address so
            // states from different Google accounts stay apart.
            var syncEntityState = base.CreateNewSyncEntityState();

            // Account is cast to GoogleAccount, so this service must only run for Google accounts
            // or the cast throws.
            syncEntityState.UserName = GoogleAccount.EmailAddress;

            return syncEntityState;
        }
    }
}
