/*
 * Builds a fresh Google contact sync engine, and the services it depends on, on each call to
 * Create. The six injected collaborators are held for the factory's lifetime and handed to every
 * engine it builds. The engine-level services are created anew inside Create and wired around one
 * shared entity state service. Construction order follows the dependencies, so each object exists
 * before it is passed on.
 */
using System.Threading.Tasks;
using PELDEBEX.ServerCluster.Sync.Import;

namespace PELDEBEX.ServerCluster.Sync.Google
{
    /// <summary>
    /// Define Contact sync engine service factory
    /// </summary>
    public class GoogleContactSyncEngineServiceFactory : DefaultSyncEngineServiceFactory<GoogleContactSyncInfo>,
        IGoogleContactSyncEngineServiceFactory
    {
        /// <summary>
        /// Assigned only in the constructor and reused unchanged by every Create call.
        /// </summary>
        private IGoogleContactSyncAccountInfoService _googleContactSyncAccountInfoService;
        private IGoogleContactSyncExternalHeaderService _googleContactSyncExternalHeaderService;
        private IGoogleContactSyncExternalEntityService _googleContactSyncExternalEntityService;
        private IGoogleContactSyncJalneLixHeaderService _googleContactSyncJalneLixHeaderService;
        private IGoogleContactSyncJalneLixEntityService _googleContactSyncJalneLixEntityService;
        private IGoogleContactSyncEntityStateService _googleContactSyncEntityStateService;

        /// <summary>
        /// Google Contact sync engine service factory constructor
        /// </summary>
        /// <param name="googleContactSyncAccountInfoService">Google Contact sync account info service</param>
        /// <param name="googleContactSyncExternalHeaderService">Google Contact sync external header service</param>
        /// <param name="googleContactSyncExternalEntityService">Google Contact sync external entity service</param>
        /// <param name="googleContactSyncJalneLixHeaderService">Google Contact sync jalnelix header service</param>
        /// <param name="googleContactSyncJalneLixEntityService">Google Contact sync jalnelix entity service</param>
        /// <param name="googleContactSyncEntityStateService">Google Contact sync entity state service</param>
        public GoogleContactSyncEngineServiceFactory(IGoogleContactSyncAccountInfoService googleContactSyncAccountInfoService,
            IGoogleContactSyncExternalHeaderService googleContactSyncExternalHeaderService,
            IGoogleContactSyncExternalEntityService googleContactSyncExternalEntityService,
            IGoogleContactSyncJalneLixHeaderService googleContactSyncJalneLixHeaderService,
            IGoogleContactSyncJalneLixEntityService googleContactSyncJalneLixEntityService,
            IGoogleContactSyncEntityStateService googleContactSyncEntityStateService)
        {
            _googleContactSyncAccountInfoService = googleContactSyncAccountInfoService;
            _googleContactSyncExternalHeaderService = googleContactSyncExternalHeaderService;
            _googleContactSyncExternalEntityService = googleContactSyncExternalEntityService;
            _googleContactSyncJalneLixHeaderService = googleContactSyncJalneLixHeaderService;
            _googleContactSyncJalneLixEntityService = googleContactSyncJalneLixEntityService;
            _googleContactSyncEntityStateService = googleContactSyncEntityStateService;
        }

        /// <summary>
        /// Create sync engine service instance
        /// </summary>
        /// <returns>Sync engine service</returns>
        public override Task<ISyncEngineService<GoogleContactSyncInfo>> Create()
        {
            // Created first because the header, entity and engine services below all take this
            // same instance, so they share one sync entity state for the run.
            var syncEngineEntityStateService = new GoogleContactSyncEngineEntityStateService(_googleContactSyncEntityStateService);
            // Combines the stored jalnelix and external header services with the state service
            // built just above.
            var syncEngineHeaderService = new GoogleContactSyncEngineHeaderService(_googleContactSyncJalneLixHeaderService, _googleContactSyncExternalHeaderService, syncEngineEntityStateService);
            // Takes no dependencies, so a new converter is made for each engine.
            var syncEngineConvertService = new GoogleContactSyncEngineConvertService();
            // Gets the account info service, both entity services, the converter and the same
            // state instance the header service holds.
            var syncEngineEntityService = new GoogleContactSyncEngineEntityService(_googleContactSyncAccountInfoService, _googleContactSyncJalneLixEntityService, _googleContactSyncExternalEntityService,
                syncEngineConvertService, syncEngineEntityStateService);
            // Final assembly: the engine receives the three engine-level services built above.
            var syncEngineService = new GoogleContactSyncEngineService(syncEngineEntityStateService, syncEngineHeaderService, syncEngineEntityService);

            // Nothing is awaited, so the result is wrapped with Task.FromResult. The cast is
            // required because Task<T> is invariant: without it FromResult would yield
            // Task<GoogleContactSyncEngineService>, which does not convert to the declared return
            // type.
            return Task.FromResult((ISyncEngineService<GoogleContactSyncInfo>)syncEngineService);
        }
    }
}
