/*
 * Supplies Google event headers to the sync engine and merges in deletions held by the delete-item
 * service, so that each of them appears as a removed header. It also fills empty timestamps before
 * a header update. When no per-calendar sync tokens are stored, it asks for a full header load. An
 * injected clock supplies every current time used here.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PELDEBEX.ServerCluster.Sync.Import;
using PELDEBEX.ServerCluster.Sync.Integration;
using Microsoft.Extensions.Logging;
using PELDEBEX.Utils.Common;
using PELDEBEX.ServerCluster.BinaryFile.Delegate;
using PELDEBEX.ServerCluster.Sync.Google;

namespace PELDEBEX.ServerCluster.Sync.Google {
    public partial class GoogleCalendarSyncEngineHeaderService : DefaultSyncEngineHeaderService<Guid, JalneLixCalendarHeader, GoogleEventId, GoogleEventHeader, GoogleCalendarSyncEntityState, JalneLixCalendarSyncHeaderInfo, GoogleCalendarSyncHeaderInfo, GoogleCalendarSyncInfo>, IGoogleCalendarSyncEngineHeaderService {
        private readonly IGoogleAccountCalendarDeleteItemService googleAccountCalendarDeleteItemService;
        /// <summary>
        /// This clock gives the timestamp of added removal headers and the last fallback for an
        /// empty timestamp.
        /// </summary>
        private readonly IDateTime dateTime;

        /// <summary>
        /// The account type label reported to the base class.
        /// </summary>
        protected override string AccountType => "Google";

        public GoogleCalendarSyncEngineHeaderService(IGoogleCalendarSyncJalneLixHeaderService syncJalneLixHeaderService, IGoogleCalendarSyncExternalHeaderService syncExternalHeaderService, IGoogleCalendarSyncEngineEntityStateService syncEngineEntityStateService, IGoogleAccountCalendarDeleteItemService googleAccountCalendarDeleteItemService, IDateTime dateTime) : base(syncJalneLixHeaderService, syncExternalHeaderService, syncEngineEntityStateService) {
            this.googleAccountCalendarDeleteItemService = googleAccountCalendarDeleteItemService;
            this.dateTime = dateTime;
        }

        protected override async Task<IDictionary<GoogleEventId, GoogleEventHeader>> LoadAllExternalUpdatedHeaders() {
            var allUpdatedHeaders = await base.LoadAllExternalUpdatedHeaders();
            // Each deleted id either marks a header already in the set as removed or adds a
            // minimal removal header.
            foreach (var googleEventId in googleAccountCalendarDeleteItemService.LoadAllDeletedItemsAndClearList()) {
                // An id already present keeps its other header data, and only IsRemoved is forced
                // to true.
                if (allUpdatedHeaders.TryGetValue(googleEventId, out var googleEventHeader)) {
                    googleEventHeader.IsRemoved = true;
                }
                else {
                    // A deleted id that is not in the set gets a header with just its Id,
                    // IsRemoved set, and the clock's current UTC time.
                    allUpdatedHeaders.Add(googleEventId, new GoogleEventHeader {
                        Id = googleEventId,
                        IsRemoved = true,
                        Timestamp = dateTime.UtcNow
                    });
                }
            }
            // The dictionary returned by the base is changed in place and handed back.
            return allUpdatedHeaders;
        }

        /// <summary>
        /// An empty timestamp is filled before the base update, using the same fallback order as
        /// the entity service: last sync, current header, then the current UTC time.
        /// </summary>
        protected override GoogleCalendarSyncEntityState UpdateExternalHeader(GoogleCalendarSyncEntityState originalEntityState, GoogleEventHeader externalHeader) {
            //In case timestamp is empty, go set it up from current sync info.
            if (externalHeader.Timestamp == DateTime.MinValue) {
                // This writes to the caller's header object, so the filled timestamp stays on it
                // after the call returns.
                if (originalEntityState.LastSyncExternalTimestamp != DateTime.MinValue)
                    externalHeader.Timestamp = originalEntityState.LastSyncExternalTimestamp;
                else if (originalEntityState.CurrentExternalHeader.Timestamp != DateTime.MinValue)
                    externalHeader.Timestamp = originalEntityState.CurrentExternalHeader.Timestamp;
                else
                    externalHeader.Timestamp = dateTime.UtcNow;
            }
            
            return base.UpdateExternalHeader(originalEntityState, externalHeader);
        }

        /// <summary>
        /// A null or empty token map means no calendar has an incremental sync token yet, so all
        /// headers are loaded. A single stored token is enough to skip the full load.
        /// </summary>
        protected override bool IsExternalLoadAll(GoogleCalendarSyncHeaderInfo externalSyncHeaderInfo) {
            return externalSyncHeaderInfo.NextSyncTokenByCalendarIdDictionary == null ||
                   externalSyncHeaderInfo.NextSyncTokenByCalendarIdDictionary.Count == 0;
        }
    }
}
