/*
 * Adapts the generic sync engine's entity step to Google Calendar events. Loads, updates and
 * deletes go through the Google external entity service, using the Account supplied by the base
 * class. Header derivation is left to the base, and then an empty timestamp is filled in so that
 * the header always carries a time. Display names are built for both the internal calendar entry
 * and the Google event.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using PELDEBEX.ServerCluster.Sync.Import;
using PELDEBEX.ServerCluster.Sync.Integration;
using Microsoft.Extensions.Logging;
using PELDEBEX.ServerCluster.BinaryFile.Delegate;
using PELDEBEX.ServerCluster.Module;
using PELDEBEX.ServerCluster.Sync.Google;

namespace PELDEBEX.ServerCluster.Sync.Google {
    /// <summary>
    /// The type arguments pair the internal side (Guid keys, JalneLixCalendarHeader,
    /// JalneLixCalendar) with the Google side (GoogleEventId, GoogleEventHeader, GoogleEvent), plus
    /// the per-entity state and sync info types.
    /// </summary>
    public class GoogleCalendarSyncEngineEntityService : DefaultSyncEngineEntityService<Guid, JalneLixCalendarHeader, JalneLixCalendar, GoogleEventId, GoogleEventHeader, GoogleEvent, GoogleCalendarSyncEntityState, GoogleCalendarSyncInfo>, IGoogleCalendarSyncEngineEntityService {
        /// <summary>
        /// The service is also passed to the base, but it is kept here under its Google-specific
        /// interface so the overrides below can call Get, Update and Delete on it directly.
        /// </summary>
        private readonly IGoogleCalendarSyncExternalEntityService syncExternalEntityService;

        public GoogleCalendarSyncEngineEntityService(IGoogleCalendarSyncAccountInfoService accountInfoService, IGoogleCalendarSyncJalneLixEntityService syncJalneLixEntityService, IGoogleCalendarSyncExternalEntityService syncExternalEntityService, IGoogleCalendarSyncEngineConvertService syncEngineConvertService, IGoogleCalendarSyncEngineEntityStateService syncEngineEntityStateService)
            : base(accountInfoService, syncJalneLixEntityService, syncExternalEntityService, syncEngineConvertService, syncEngineEntityStateService) {
            this.syncExternalEntityService = syncExternalEntityService;
        }

        protected override async Task<GoogleEvent> LoadExternalEntity(GoogleCalendarSyncEntityState syncEntityState) {
            // The event is found by the id in the state's current external header, so that header
            // must be set before a load.
            GoogleEventId externalEntityId = syncEntityState.CurrentExternalHeader.Id;
            return await syncExternalEntityService.Get(Account, externalEntityId);
        }

        protected override async Task<GoogleEvent> UpdateExternalEntity(GoogleCalendarSyncEntityState syncEntityState, GoogleEvent externalEntity) {
            // The state argument is not used here. The event is sent as given, and the service's
            // returned event goes back to the caller.
            return await syncExternalEntityService.Update(Account, externalEntity);
        }

        protected override async Task DeleteExternalEntity(GoogleCalendarSyncEntityState syncEntityState, GoogleEventId externalId) {
            await syncExternalEntityService.Delete(Account, externalId);
        }

        protected override (GoogleEventHeader ExternalHeader, bool IsExternalChanged) GetExternalHeader(GoogleCalendarSyncEntityState syncEntityState, GoogleEvent externalEntity, bool isExternalChanged, bool isDeleteOperation) {
            // The base decides the header and the change flag. This override changes only the
            // timestamp and returns isChanged as it came.
            var (googleEventHeader, isChanged) = base.GetExternalHeader(syncEntityState, externalEntity, isExternalChanged, isDeleteOperation);

            //In case timestamp is empty, go set it up from current sync info.
            if (googleEventHeader.Timestamp == DateTime.MinValue) {
                // Fallback order is the last synced external timestamp, then the current external
                // header's timestamp, then the current UTC time; each is skipped while it is
                // DateTime.MinValue.
                if (syncEntityState.LastSyncExternalTimestamp != DateTime.MinValue)
                    googleEventHeader.Timestamp = syncEntityState.LastSyncExternalTimestamp;
                else if (syncEntityState.CurrentExternalHeader.Timestamp != DateTime.MinValue)
                    googleEventHeader.Timestamp = syncEntityState.CurrentExternalHeader.Timestamp;
                else
                    googleEventHeader.Timestamp = DateTime.UtcNow;
            }

            return (googleEventHeader, isChanged);
        }

        /// <summary>
        /// Also used as the prefix of the Google display name below.
        /// </summary>
        protected override string ExternalSourceName => "Google";

        protected override string GetDisplayName(JalneLixCalendar jalneLixEntity) {
            var startTime = jalneLixEntity.CalendarLong.Calendar.StartTime;
            var eventSubject = jalneLixEntity.CalendarLong.Calendar.Subject;
            // The internal start time appears in its default string form, followed by the subject.
            return $"INFO Calendar '{startTime}', {eventSubject}";
        }
        /// <summary>
        /// All-day events carry only Start.Date and timed events only Start.DateTime, so the date
        /// string is tried first and the timed value is the fallback. A cancelled occurrence carries
        /// only its original start.
        /// </summary>
        protected override string GetDisplayName(GoogleEvent externalEntity) {
            // Either Start or OriginalStartTime is expected to be non-null, because the next lines
            // read from the result.
            var googleEventStart = externalEntity.Event.Start ?? externalEntity.Event.OriginalStartTime;
            var googleEventStartTime = googleEventStart.Date;
            if (string.IsNullOrWhiteSpace(googleEventStartTime)) {
                googleEventStartTime = $"{googleEventStart.DateTime}";
            }
            // The result reads as Google, then the quoted start, then the event summary.
            return $"{ExternalSourceName} '{googleEventStartTime}', {externalEntity.Event.Summary}";
        }
    }
}
