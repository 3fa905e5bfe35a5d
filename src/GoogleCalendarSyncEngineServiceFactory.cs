/*
 * Builds a new Google Calendar sync engine on each Create call from services injected once into
 * the factory. The engine's own services are built in dependency order: first the state service,
 * then the header and entity services that both take it, and last the engine that combines all
 * three. Each call makes new engine objects and SystemDateTime clocks, so two engines share only
 * the injected services.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using PELDEBEX.ServerCluster.Module;
using PELDEBEX.ServerCluster.Sync.Import;
using PELDEBEX.ServerCluster.Sync.Integration;
using Microsoft.Extensions.Logging;
using PELDEBEX.ServerCluster.BinaryFile.Delegate;
using PELDEBEX.ServerCluster.Sync.Google;
using PELDEBEX.Utils.Common;

namespace PELDEBEX.ServerCluster.Sync.Google {
    public class GoogleCalendarSyncEngineServiceFactory : DefaultSyncEngineServiceFactory<GoogleCalendarSyncInfo>, IGoogleCalendarSyncEngineServiceFactory {
        private readonly IGoogleCalendarSyncAccountInfoService googleCalendarSyncAccountInfoService;
        private readonly IGoogleCalendarSyncExternalHeaderService googleCalendarSyncExternalHeaderService;
        private readonly IGoogleCalendarSyncExternalEntityService googleCalendarSyncExternalEntityService;
        private readonly IGoogleCalendarSyncJalneLixHeaderService googleCalendarSyncJalneLixHeaderService;
        private readonly IGoogleCalendarSyncJalneLixEntityService googleCalendarSyncJalneLixEntityService;
        private readonly IGoogleCalendarSyncEntityStateService googleCalendarSyncEntityStateService;
        private readonly IGoogleAccountCalendarDeleteItemService googleAccountCalendarDeleteItemService;
        private readonly IFileTransferServer fileTransferServer;

        public GoogleCalendarSyncEngineServiceFactory(
            IGoogleCalendarSyncAccountInfoService googleCalendarSyncAccountInfoService,
            IGoogleCalendarSyncExternalHeaderService googleCalendarSyncExternalHeaderService,
            IGoogleCalendarSyncExternalEntityService googleCalendarSyncExternalEntityService,
            IGoogleCalendarSyncJalneLixHeaderService googleCalendarSyncJalneLixHeaderService,
            IGoogleCalendarSyncJalneLixEntityService googleCalendarSyncJalneLixEntityService,
            IGoogleCalendarSyncEntityStateService googleCalendarSyncEntityStateService,
            IGoogleAccountCalendarDeleteItemService googleAccountCalendarDeleteItemService,
            IFileTransferServer fileTransferServer) {

            this.googleCalendarSyncAccountInfoService = googleCalendarSyncAccountInfoService;
            this.googleCalendarSyncExternalHeaderService = googleCalendarSyncExternalHeaderService;
            this.googleCalendarSyncExternalEntityService = googleCalendarSyncExternalEntityService;
            this.googleCalendarSyncJalneLixHeaderService = googleCalendarSyncJalneLixHeaderService;
            this.googleCalendarSyncJalneLixEntityService = googleCalendarSyncJalneLixEntityService;
            this.googleCalendarSyncEntityStateService = googleCalendarSyncEntityStateService;
            this.googleAccountCalendarDeleteItemService = googleAccountCalendarDeleteItemService;
            this.fileTransferServer = fileTransferServer;
        }

        /// <summary>
        /// The engine's services are built here with new, not injected, so a change to their
        /// constructors has to be made here as well.
        /// </summary>
        public override async Task<ISyncEngineService<GoogleCalendarSyncInfo>> Create() {
            // The task is already complete, so Create finishes synchronously even though its
            // signature is async.
            await Task.CompletedTask;
            // This one state service instance goes to the header, entity and engine services, so
            // all three work through the same object.
            var googleCalendarSyncEngineEntityStateService = new GoogleCalendarSyncEngineEntityStateService(googleCalendarSyncEntityStateService);
            // The header service gets its own SystemDateTime for removal headers and the fallback
            // timestamps.
            var googleCalendarSyncEngineHeaderService = new GoogleCalendarSyncEngineHeaderService(googleCalendarSyncJalneLixHeaderService, googleCalendarSyncExternalHeaderService, googleCalendarSyncEngineEntityStateService, googleAccountCalendarDeleteItemService, new SystemDateTime());
            // The convert service is created anew for each engine.
            var googleCalendarSyncEngineConvertService = new GoogleCalendarSyncEngineConvertService(new SystemDateTime());
            // The external entity and account info services here are the factory's own instances,
            // so every engine created uses the same ones.
            var googleCalendarSyncEngineEntityService = new GoogleCalendarSyncEngineEntityService(googleCalendarSyncAccountInfoService, googleCalendarSyncJalneLixEntityService, googleCalendarSyncExternalEntityService, googleCalendarSyncEngineConvertService, googleCalendarSyncEngineEntityStateService);
            // Each service has to exist before the one that takes it, which fixes this order.
            var googleCalendarSyncEngineService = new GoogleCalendarSyncEngineService(googleCalendarSyncEngineEntityStateService, googleCalendarSyncEngineHeaderService, googleCalendarSyncEngineEntityService);
            return googleCalendarSyncEngineService;
        }
    }
}
