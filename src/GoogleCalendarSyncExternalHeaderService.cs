/*
 * Builds the dictionary of Google Calendar event headers for one account, choosing per calendar
 * between a full load and an incremental load driven by stored next-sync tokens.
 * LoadAllExternalHeaders compares the configured calendar ids with the tokens kept in the original
 * header info, loads each calendar through the API service, and records the returned tokens in the
 * updating header info. Cancelled instances of recurring events take their ICalUID from the parent
 * header or from the API before being added. A 410 response reloads the previously synced
 * calendars in full. GetDistinctions turns a header's UId into its matching key.
 */
using Google;
using Google.Apis.Calendar.v3.Data;
using Google.Apis.Requests;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using PELDEBEX.ServerCluster.Module;
using PELDEBEX.ServerCluster.Sync.Import;
using PELDEBEX.Utils.Common;
using ILogger = Microsoft.Extensions.Logging.ILogger;


namespace PELDEBEX.ServerCluster.Sync.Google;

public class GoogleCalendarSyncExternalHeaderService : DefaultSyncExternalHeaderService<GoogleEventId, GoogleEventHeader, GoogleCalendarSyncHeaderInfo>, IGoogleCalendarSyncExternalHeaderService
{
    private static readonly ILogger _Log = AppLogger.CreateLogger(MethodInfo.GetCurrentMethod()?.DeclaringType);

    private readonly IGoogleCalendarApiService _googleCalendarApiService;
    private readonly IGoogleCalendarSyncEntityStateService _googleCalendarSyncEntityStateService;

    public GoogleCalendarSyncExternalHeaderService
    (
        IGoogleCalendarApiService googleCalendarApiService,
        IGoogleCalendarSyncEntityStateService googleCalendarSyncEntityStateService,
        IDateTime dateTime
    ) : base(dateTime)
    {
        _googleCalendarApiService = googleCalendarApiService;
        _googleCalendarSyncEntityStateService = googleCalendarSyncEntityStateService;
    }


    /// <summary>
    /// The account must be a GoogleAccount, or the cast throws. Calendars are sorted into three
    /// sets: configured with no token (missing), configured with a token (partially missing) and
    /// holding a token but no longer configured (unused). For example, configured {A, B} with
    /// tokens {B, C} gives missing {A}, partially missing {B} and unused {C}.
    /// </summary>
    public override async Task<IDictionary<GoogleEventId, GoogleEventHeader>> LoadAllExternalHeaders(AccountBase account, GoogleCalendarSyncHeaderInfo originalSyncHeaderInfo, GoogleCalendarSyncHeaderInfo updatingSyncHeaderInfo)
    {
        var googleAccount = (GoogleAccount)account;

        var googleAccountTokenId = googleAccount.Token.Id;

        var currentCalendarIds = googleAccount.Config.CalendarSyncFolders.Select(x => x.Id).ToHashSet();
        var originalNextSyncTokenByCalendarIdDictionary = originalSyncHeaderInfo.NextSyncTokenByCalendarIdDictionary;
        var missingCalendarIds = new HashSet<string>();
        var partiallyMissingCalendarIds = new HashSet<string>();
        var unusedCalendarIds = new HashSet<string>();

        // Currently available calendars
        foreach (var calendarId in currentCalendarIds)
        {
            if (originalNextSyncTokenByCalendarIdDictionary.ContainsKey(calendarId))
            {
                partiallyMissingCalendarIds.Add(calendarId);
            }
            else
            {
                missingCalendarIds.Add(calendarId);
            }
        }

        foreach (var calendarId in originalNextSyncTokenByCalendarIdDictionary.Keys)
        {
            if (!currentCalendarIds.Contains(calendarId))
            {
                unusedCalendarIds.Add(calendarId);
            }
        }

        var externalHeaders = new Dictionary<GoogleEventId, GoogleEventHeader>();

        var updatingNextSyncTokenByCalendarIdDictionary = updatingSyncHeaderInfo.NextSyncTokenByCalendarIdDictionary;
        // Cleared so that afterwards it holds tokens only for the calendars loaded in this call,
        // which drops the tokens of unused calendars.
        updatingNextSyncTokenByCalendarIdDictionary.Clear();

        // The partially missing set is already built, so clearing here leaves its calendars in
        // place but makes the lookup below find no token. In the {A, B} / {B, C} example, B is
        // then requested without its token because C is unused.
        if (missingCalendarIds.Count > 0 || unusedCalendarIds.Count > 0)
        {
            // With this, no calendar is loaded partially
            originalNextSyncTokenByCalendarIdDictionary.Clear();
        }

        // A calendar that did not exist earlier, or the calendar was recreated by chance
        // Load all events from that calendar for the first time
        foreach (var calendarId in missingCalendarIds)
        {
            // Requested without a token; events are keyed by GoogleEventId, so a later event with
            // the same id overwrites an earlier one.
            var result = await _googleCalendarApiService.LoadAllHeaders(googleAccount.Token.Id, calendarId);

            updatingNextSyncTokenByCalendarIdDictionary[calendarId] = result.NextSyncToken;

            foreach (var @event in result.Data)
            {
                var externalHeader = @event.ToEventHeader(calendarId);

                externalHeaders[externalHeader.Id] = externalHeader;
            }
        }

        try
        {
            // Previously synced calendar but with the addition of an event to this calendar
            // Incremental loading using NextSyncToken for event changes
            var syncedEvents = new List<GoogleEventHeader>();

            // Cancelled exceptions of recurring events are held back until every ordinary event is
            // in externalHeaders, so their parent can be looked up there.
            var ownExceptionEvents = new List<(string calendarId, Event @event)>();

            foreach (var calendarId in partiallyMissingCalendarIds)
            {
                originalNextSyncTokenByCalendarIdDictionary.TryGetValue(calendarId, out var nextSyncToken);

                var result = await _googleCalendarApiService.LoadAllHeaders(googleAccountTokenId, calendarId, nextSyncToken);

                updatingNextSyncTokenByCalendarIdDictionary[calendarId] = result.NextSyncToken;

                foreach (var @event in result.Data)
                {
                    var externalHeader = @event.ToEventHeader(calendarId);

                    // Only cancelled instances that point to a parent recurring event are
                    // deferred; every other event, including cancelled non-recurring ones, goes
                    // straight to syncedEvents.
                    if (!String.IsNullOrWhiteSpace(@event.RecurringEventId) && @event.Status.EqualsInvariant("cancelled"))
                    {
                        // Add it later in order to merge with the initial event
                        ownExceptionEvents.Add((calendarId, @event));
                    }
                    else
                    {
                        syncedEvents.Add(externalHeader);
                    }
                }
            }

            // Apply the new changes
            foreach (var externalHeader in syncedEvents)
            {
                // Applied only after all calendars load, so a 410 partway through discards every
                // incremental result instead of mixing it with the full reload.
                externalHeaders[externalHeader.Id] = externalHeader;
            }

            // Deal with exception events
            foreach (var (calendarId, @event) in ownExceptionEvents)
            {
                // The parent's id is formed from the same calendar and the exception's
                // RecurringEventId.
                var oldEventId = new GoogleEventId
                {
                    CalendarId = calendarId,
                    Id = @event.RecurringEventId
                };

                // When the parent header is marked removed, the exception is not added at all.
                if (externalHeaders.TryGetValue(oldEventId, out var oldExternalHeader))
                {
                    // Get an initial ICalUID for an cancelled event
                    if (!oldExternalHeader.IsRemoved)
                    {
                        @event.ICalUID = oldExternalHeader.UId;

                        var externalHeader = @event.ToEventHeader(calendarId);

                        externalHeaders[externalHeader.Id] = externalHeader;
                    }
                }
                else
                {
                    // With no parent in this load, the exception is kept only if the state service
                    // maps the parent id to a non-empty Guid.
                    var isSynced = _googleCalendarSyncEntityStateService.GetJalneLixAppointmentId(googleAccount.EmailAddress, oldEventId) != Guid.Empty;

                    if (isSynced)
                    {
                        // In a nutshell, cancelled exception events do not receive ICalUID which is essential for us
                        // https://stackoverflow.com/questions/39426594/google-calendar-api-exceptions-has-no-icaluid

                        try
                        {
                            // If this lookup fails, the error is logged and the event is still
                            // added with whatever ICalUID it already had.
                            var icalUID = await _googleCalendarApiService.GetICalUID(googleAccountTokenId, calendarId, @event.RecurringEventId);

                            @event.ICalUID = icalUID;
                        }
                        catch (Exception ex)
                        {
                            _Log.LogError(ex, "Not possible to get ICalUID for recurring event with Id {0} from calendar {1}", @event.RecurringEventId, calendarId);
                        }

                        var externalHeader = @event.ToEventHeader(calendarId);

                        externalHeaders[externalHeader.Id] = externalHeader;
                    }
                }
            }
        }
        catch (GoogleApiException ex) when (ex.HttpStatusCode == HttpStatusCode.Gone)
        {
            // Server could expire NextSyncToken. In that case GoneException will be thrown (410).
            // Load all events from the beginning.

            foreach (var calendarId in partiallyMissingCalendarIds)
            {
                // Every previously synced calendar is reloaded without a token, and its events
                // overwrite entries by id. Cancelled exceptions are not given a parent ICalUID on
                // this path, and the fresh tokens replace any written before the failure.
                var result = await _googleCalendarApiService.LoadAllHeaders(googleAccountTokenId, calendarId);

                updatingNextSyncTokenByCalendarIdDictionary[calendarId] = result.NextSyncToken;

                foreach (var @event in result.Data)
                {
                    var externalHeader = @event.ToEventHeader(calendarId);

                    externalHeaders[externalHeader.Id] = externalHeader;
                }
            }

            // Reset dictionary
            originalSyncHeaderInfo.NextSyncTokenByCalendarIdDictionary.Clear();
        }

        // Holds the full loads plus the incremental changes, keyed by calendar and event id.
        return externalHeaders;
    }


    /// <summary>
    /// Returns one entry, the header's UId, or an empty list when the header is null or its UId is
    /// blank.
    /// </summary>
    public override IList<string> GetDistinctions(GoogleEventHeader externalHeader)
    {
        var distinctions = new List<string>();

        if (!String.IsNullOrWhiteSpace(externalHeader?.UId))
        {
            distinctions.Add(externalHeader.UId);
        }

        return distinctions;
    }
}
