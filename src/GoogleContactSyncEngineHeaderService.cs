using System;
using PELDEBEX.ServerCluster.Sync.Import;
using PELDEBEX.ServerCluster.Sync.Integration;

namespace PELDEBEX.ServerCluster.Sync.Google
{
    /// <summary>
    /// Define Contact sync engine header service
    /// </summary>
    public class GoogleContactSyncEngineHeaderService : DefaultSyncEngineHeaderService<Guid, JalneLixContactHeader, string, GoogleContactHeader, GoogleContactSyncEntityState, JalneLixContactSyncHeaderInfo, GoogleContactSyncHeaderInfo, GoogleContactSyncInfo>,
        IGoogleContactSyncEngineHeaderService
    {
        /// <summary>
        /// Account type
        /// </summary>
        protected override string AccountType => ExternalSources.Google;

        /// <summary>
        /// Contact sync engine header service constructor
        /// </summary>
        /// <param name="syncJalneLixHeaderService">Sync jalnelix header service</param>
        /// <param name="syncExternalHeaderService">Sync external header service</param>
        /// <param name="syncEngineEntityStateService">Sync entity state service</param>
        public GoogleContactSyncEngineHeaderService(IGoogleContactSyncJalneLixHeaderService syncJalneLixHeaderService, IGoogleContactSyncExternalHeaderService syncExternalHeaderService,
            IGoogleContactSyncEngineEntityStateService syncEngineEntityStateService)
            : base(syncJalneLixHeaderService, syncExternalHeaderService, syncEngineEntityStateService)
        {
        }

        /// <summary>
        /// Check if this external header sync info needs load all
        /// </summary>
        /// <param name="externalSyncHeaderInfo">External header sync info</param>
        /// <returns>Is load all</returns>
        protected override bool IsExternalLoadAll(GoogleContactSyncHeaderInfo externalSyncHeaderInfo)
        {
            // An empty or whitespace sync token means there is no saved position, for example
            // after the account changed or on the first run. In that case every external contact
            // header has to be loaded instead of only the changes.
            return string.IsNullOrWhiteSpace(externalSyncHeaderInfo.NextSyncToken);
        }
    }
}
