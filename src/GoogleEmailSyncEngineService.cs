/*
 * Assembles the generic sync engine for Gmail email from its state, header and entity services.
 */
using System;
using PELDEBEX.ServerCluster.Sync.Import;
using PELDEBEX.ServerCluster.Sync.Integration;

namespace PELDEBEX.ServerCluster.Sync.Google {
	public class GoogleEmailSyncEngineService:
		DefaultSyncEngineService<Guid, JalneLixEmailHeader, string, GoogleEmailHeader, GoogleEmailSyncEntityState,
			JalneLixEmailSyncHeaderInfo, GoogleEmailSyncHeaderInfo, GoogleEmailSyncInfo> {
		public GoogleEmailSyncEngineService(IGoogleEmailSyncEngineEntityStateService syncEngineEntityStateService,
			IGoogleEmailSyncEngineHeaderService syncEngineHeaderService,
			IGoogleEmailSyncEngineEntityService syncEngineEntityService) :
			base(syncEngineEntityStateService, syncEngineHeaderService, syncEngineEntityService) {
		}

		/// <summary>
		/// These singular and plural names for the synced entity kind are supplied to the base
		/// class through overrides.
		/// </summary>
		protected override string EntityType => "Email";
		protected override string EntityTypePlural => "Emails";
	}
}
