/*
 * Plugs the Google Calendar state, header and entity services into the generic sync engine, which
 * runs the sync itself. This class adds only the entity-type labels. The factory gives all three
 * services the same state service instance.
 */
using System;
using PELDEBEX.ServerCluster.Sync.Import;
using PELDEBEX.ServerCluster.Sync.Integration;
using Microsoft.Extensions.Logging;
using PELDEBEX.ServerCluster.BinaryFile.Delegate;
using PELDEBEX.ServerCluster.Module;
using PELDEBEX.ServerCluster.Sync.Google;

namespace PELDEBEX.ServerCluster.Sync.Google {
    public class GoogleCalendarSyncEngineService : DefaultSyncEngineService<Guid, JalneLixCalendarHeader, GoogleEventId, GoogleEventHeader, GoogleCalendarSyncEntityState, JalneLixCalendarSyncHeaderInfo, GoogleCalendarSyncHeaderInfo, GoogleCalendarSyncInfo> {
        public GoogleCalendarSyncEngineService(IGoogleCalendarSyncEngineEntityStateService syncEngineEntityStateService, IGoogleCalendarSyncEngineHeaderService syncEngineHeaderService, IGoogleCalendarSyncEngineEntityService syncEngineEntityService)
            : base(syncEngineEntityStateService, syncEngineHeaderService, syncEngineEntityService) {
        }

        /// <summary>
        /// Singular and plural labels the base uses for the items it syncs.
        /// </summary>
        protected override string EntityType => "Calendar";
        protected override string EntityTypePlural => "Calendars";
    }
}
