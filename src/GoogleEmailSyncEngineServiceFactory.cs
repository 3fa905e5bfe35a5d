/*
 * Builds a new Gmail email sync engine on each Create call from services injected once into the
 * factory. Create wires a single entity state service into the header service, the entity service
 * and the engine, so all three share it. It also gives the entity service a new convert service
 * and the email sync service used for moving EML files. Construction follows the dependencies: the
 * state service first, then the header and entity services, then the engine that takes all three.
 */
using System.Threading.Tasks;
using PELDEBEX.ServerCluster.Sync.Import;
using PELDEBEX.ServerCluster.Sync.Integration;

namespace PELDEBEX.ServerCluster.Sync.Google {
	public class GoogleEmailSyncEngineServiceFactory: DefaultSyncEngineServiceFactory<GoogleEmailSyncInfo>,
		IGoogleEmailSyncEngineServiceFactory  {
		/// <summary>
		/// The injected services are stored unchanged and reused by every engine the factory
		/// creates.
		/// </summary>
		private readonly IGoogleEmailSyncAccountInfoService m_accountInfoService;
		private readonly IGoogleEmailSyncExternalHeaderService m_externalHeaderService;
		private readonly IGoogleEmailSyncExternalEntityService m_externalEntityService;
		private readonly IGoogleEmailSyncJalneLixHeaderService m_jalneLixHeaderService;
		private readonly IGoogleEmailSyncJalneLixEntityService m_jalneLixEntityService;
		private readonly IGoogleEmailSyncEntityStateService m_entityStateService;
		private readonly IEmailSyncService m_emailSyncService;


		public GoogleEmailSyncEngineServiceFactory(IGoogleEmailSyncAccountInfoService googleEmailSyncAccountInfoService,
			IGoogleEmailSyncExternalHeaderService googleEmailSyncExternalHeaderService,
			IGoogleEmailSyncExternalEntityService googleEmailSyncExternalEntityService,
			IGoogleEmailSyncJalneLixHeaderService googleEmailSyncJalneLixHeaderService,
			IGoogleEmailSyncJalneLixEntityService googleEmailSyncJalneLixEntityService,
			IGoogleEmailSyncEntityStateService googleEmailSyncEntityStateService,
			IEmailSyncService emailSyncService) {
			m_accountInfoService = googleEmailSyncAccountInfoService;
			m_externalHeaderService = googleEmailSyncExternalHeaderService;
			m_externalEntityService = googleEmailSyncExternalEntityService;
			m_jalneLixHeaderService = googleEmailSyncJalneLixHeaderService;
			m_jalneLixEntityService = googleEmailSyncJalneLixEntityService;
			m_entityStateService = googleEmailSyncEntityStateService;
			m_emailSyncService = emailSyncService;
		}

		public override async Task<ISyncEngineService<GoogleEmailSyncInfo>> Create() {
			// Awaiting an already completed task does not yield, so the whole method runs
			// synchronously and returns a completed task.
			await Task.CompletedTask;

			var googleEmailSyncEngineEntityStateService = new GoogleEmailSyncEngineEntityStateService(m_entityStateService);
			var googleEmailSyncEngineHeaderService = new GoogleEmailSyncEngineHeaderService(m_jalneLixHeaderService,
				m_externalHeaderService, googleEmailSyncEngineEntityStateService);

			// Unlike the injected services, the convert service is created per call and used only
			// by this engine's entity service.
			var googleEmailSyncEngineConvertService = new GoogleEmailSyncEngineConvertService();

			var googleEmailSyncEngineEntityService = new GoogleEmailSyncEngineEntityService(m_accountInfoService,
				m_jalneLixEntityService, m_externalEntityService, googleEmailSyncEngineConvertService,
					googleEmailSyncEngineEntityStateService, m_emailSyncService);

			var syncEngineService = new GoogleEmailSyncEngineService(googleEmailSyncEngineEntityStateService,
				googleEmailSyncEngineHeaderService, googleEmailSyncEngineEntityService);
			return syncEngineService;
		}
	}
}
