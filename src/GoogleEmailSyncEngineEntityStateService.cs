/*
 * Creates sync state records for Gmail email sync and stamps each new record with the account's
 * email address; all other state handling comes from the generic base.
 */
using System;
using PELDEBEX.ServerCluster.Sync.Import;
using PELDEBEX.ServerCluster.Sync.Integration;

namespace PELDEBEX.ServerCluster.Sync.Google {
	public class GoogleEmailSyncEngineEntityStateService:
		DefaultSyncEngineEntityStateService<Guid, JalneLixEmailHeader, string,
			GoogleEmailHeader, GoogleEmailSyncEntityState, JalneLixEmailSyncHeaderInfo, GoogleEmailSyncHeaderInfo, 
			GoogleEmailSyncInfo>,
		IGoogleEmailSyncEngineEntityStateService {
		public GoogleEmailSyncEngineEntityStateService(IGoogleEmailSyncEntityStateService syncEntityStateService) :
			base(syncEntityStateService) {
		}

		public override GoogleEmailSyncEntityState CreateNewSyncEntityState() {
			var ret = base.CreateNewSyncEntityState();
			// The cast requires the base Account to be a GoogleAccount; otherwise it throws
			// InvalidCastException.
			ret.UserName = ((GoogleAccount) Account).EmailAddress;
			return ret;
		}
	}
}
