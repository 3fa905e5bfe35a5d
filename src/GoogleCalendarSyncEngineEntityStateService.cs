/*
 * Specializes the generic per-entity sync state service for Google Calendar. Every newly created
 * state records the account's email address as its user name, and the account is read through the
 * base's Account property.
 */
using System;
using PELDEBEX.ServerCluster.Sync.Import;
using PELDEBEX.ServerCluster.Sync.Integration;
using Microsoft.Extensions.Logging;
using PELDEBEX.ServerCluster.BinaryFile.Delegate;
using PELDEBEX.ServerCluster.Module;
using PELDEBEX.ServerCluster.Sync.Google;

namespace PELDEBEX.ServerCluster.Sync.Google {
    public class GoogleCalendarSyncEngineEntityStateService : DefaultSyncEngineEntityStateService<Guid, JalneLixCalendarHeader, GoogleEventId, GoogleEventHeader, GoogleCalendarSyncEntityState, JalneLixCalendarSyncHeaderInfo, GoogleCalendarSyncHeaderInfo, GoogleCalendarSyncInfo>, IGoogleCalendarSyncEngineEntityStateService {
        /// <summary>
        /// The cast throws InvalidCastException unless Account is a GoogleAccount, so this service
        /// only works with Google accounts.
        /// </summary>
        private GoogleAccount GoogleAccount => (GoogleAccount) Account;

        public GoogleCalendarSyncEngineEntityStateService(IGoogleCalendarSyncEntityStateService syncEntityStateService) : base(syncEntityStateService) {

        }

        public override GoogleCalendarSyncEntityState CreateNewSyncEntityState() {
            var newEntityState = base.CreateNewSyncEntityState();
            // This overwrites any user name the base assigned when it created the state.
            newEntityState.UserName = GoogleAccount.EmailAddress;
            return newEntityState;
        }
    }


}
