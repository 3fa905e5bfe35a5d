using System;
using PELDEBEX.ServerCluster.Sync.Import;
using PELDEBEX.ServerCluster.Sync.Integration;

namespace PELDEBEX.ServerCluster.Sync.Google
{
    /// <summary>
    /// Define Contact sync engine service
    /// </summary>
    public class GoogleContactSyncEngineService : DefaultSyncEngineService<Guid, JalneLixContactHeader, string, GoogleContactHeader, GoogleContactSyncEntityState,
        JalneLixContactSyncHeaderInfo, GoogleContactSyncHeaderInfo, GoogleContactSyncInfo>
    {
        /// <summary>
        /// Entity type
        /// </summary>
        protected override string EntityType => "Contact";

        /// <summary>
        /// Entity type plural
        /// </summary>
        protected override string EntityTypePlural => "Contacts";

        /// <summary>
        /// Contact sync engine service constructor
        /// </summary>
        /// <param name="syncEngineEntityStateService">Sync engine entity state service</param>
        /// <param name="syncEngineHeaderService">Sync engine header service</param>
        /// <param name="syncEngineEntityService">Sync engine entity service</param>
        public GoogleContactSyncEngineService(IGoogleContactSyncEngineEntityStateService syncEngineEntityStateService, IGoogleContactSyncEngineHeaderService syncEngineHeaderService,
            IGoogleContactSyncEngineEntityService syncEngineEntityService)
            : base(syncEngineEntityStateService, syncEngineHeaderService, syncEngineEntityService)
        {
        }
    }
}
