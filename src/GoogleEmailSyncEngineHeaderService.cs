/*
 * Configures the generic header-comparison step for Gmail. It reports the Google account type,
 * decides when the external side must be loaded in full, and leaves the unpaired-header loading
 * step empty.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PELDEBEX.ServerCluster.Module;
using PELDEBEX.ServerCluster.Sync.Import;
using PELDEBEX.ServerCluster.Sync.Integration;

namespace PELDEBEX.ServerCluster.Sync.Google {
	public class GoogleEmailSyncEngineHeaderService:
		DefaultSyncEngineHeaderService<System.Guid, JalneLixEmailHeader, string, GoogleEmailHeader,
			GoogleEmailSyncEntityState, JalneLixEmailSyncHeaderInfo, GoogleEmailSyncHeaderInfo, GoogleEmailSyncInfo>,
		IGoogleEmailSyncEngineHeaderService{

		protected override string AccountType => Sync.AccountType.Google;

		public GoogleEmailSyncEngineHeaderService(IGoogleEmailSyncJalneLixHeaderService syncJalneLixHeaderService,
			IGoogleEmailSyncExternalHeaderService syncExternalHeaderService,
			IGoogleEmailSyncEngineEntityStateService syncEngineEntityStateService) : 
			base(syncJalneLixHeaderService, syncExternalHeaderService, syncEngineEntityStateService) {
		}

		/// <summary>
		/// Returns an already completed task without touching either dictionary, so headers without
		/// a partner get no extra loading here.
		/// </summary>
		protected override Task LoadAllUnPaired(IDictionary<Guid, JalneLixEmailHeader> jalneLixUpdatedHeaders,
			IDictionary<string, GoogleEmailHeader> externalUpdatedHeaders) {
			return Task.CompletedTask;
		}

		/// <summary>
		/// A missing HistoryId means a full external load; once a HistoryId is stored, this returns
		/// false.
		/// </summary>
		protected override bool IsExternalLoadAll(GoogleEmailSyncHeaderInfo externalSyncHeaderInfo) {
			return !externalSyncHeaderInfo.HistoryId.HasValue;
		}
	}
}
