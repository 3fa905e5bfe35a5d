/*
 * Carries out calendar sync operations on the Google side: getting, saving, updating and deleting
 * events, and building their ids and headers. Each operation takes the token id from the
 * GoogleAccount, passes it with the calendar id and event to IGoogleCalendarApiService, and wraps
 * the response in a new GoogleEvent that keeps the caller's calendar id. Save and Update first
 * send any event with a RecurrenceId through ProcForGoogleRecurrenceInstanceEvent. That method
 * looks up the series appointment, realigns the original start time and links RecurringEventId to
 * the Google id stored for that series. GetEntityHeader may fill a missing ICalUID from the series
 * event by blocking on the API call.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using PELDEBEX.ServerCluster.Module;
using PELDEBEX.ServerCluster.Object;
using PELDEBEX.ServerCluster.Sync.Import;
using PELDEBEX.ServerCluster.Sync.Integration;
using PELDEBEX.Utils.Common;

namespace PELDEBEX.ServerCluster.Sync.Google
{
    public class GoogleCalendarSyncExternalEntityService : DefaultSyncExternalEntityService<GoogleEventId, GoogleEventHeader, GoogleEvent>, IGoogleCalendarSyncExternalEntityService
    {
        private static readonly ILogger _logger = AppLogger.CreateLogger(MethodInfo.GetCurrentMethod()?.DeclaringType);

        private readonly IGoogleCalendarApiService _googleCalendarApiService;
        private readonly ICalendarSyncService _calendarSyncService;
        private readonly IGoogleCalendarSyncEntityStateService _googleCalendarSyncEntityStateService;

        public GoogleCalendarSyncExternalEntityService(
            IGoogleCalendarApiService googleCalendarApiService,
            ICalendarSyncService calendarSyncService,
            IGoogleCalendarSyncEntityStateService googleCalendarSyncEntityStateService,
            IDateTime dateTime) : base(dateTime)
        {
            _googleCalendarApiService = googleCalendarApiService;
            _calendarSyncService = calendarSyncService;
            _googleCalendarSyncEntityStateService = googleCalendarSyncEntityStateService;
        }

        public override async Task<GoogleEvent> Get(AccountBase account, GoogleEventId id)
        {
            // GetTokenId casts to GoogleAccount, so a non-Google account throws here.
            var tokenId = GetTokenId(account);
            var response = await _googleCalendarApiService.Get(tokenId, id.CalendarId, id.Id);
            var entity = new GoogleEvent
            {
                CalendarId = id.CalendarId,
                Event = response
            };

            return entity;
        }

        public override async Task<GoogleEvent> Save(AccountBase account, GoogleEvent entity)
        {
            var googleAccount = (GoogleAccount)account;
            var tokenId = googleAccount.Token.Id;

            // An empty RecurrenceId marks a standalone event. Otherwise entity.Event is changed in
            // place before it is sent.
            if (entity.RecurrenceId != Guid.Empty)
                await ProcForGoogleRecurrenceInstanceEvent(entity, googleAccount.EmailAddress);

            var response = await _googleCalendarApiService.Save(tokenId, entity.CalendarId, entity.Event);
            var result = new GoogleEvent
            {
                CalendarId = entity.CalendarId,
                Event = response
            };

            return result;
        }

        public override async Task<GoogleEvent> Update(AccountBase account, GoogleEvent entity)
        {
            var googleAccount = (GoogleAccount)account;
            var tokenId = googleAccount.Token.Id;
            var calendarId = entity.CalendarId;

            if (entity.RecurrenceId != Guid.Empty)
                await ProcForGoogleRecurrenceInstanceEvent(entity, googleAccount.EmailAddress);
            else
                entity.Event.RecurringEventId = null;

            var response = await _googleCalendarApiService.Update(tokenId, calendarId, entity.Event);
            var result = new GoogleEvent
            {
                CalendarId = calendarId,
                Event = response
            };

            return result;
        }

        public override async Task Delete(AccountBase account, GoogleEventId id)
        {
            var tokenId = GetTokenId(account);
            await _googleCalendarApiService.Delete(tokenId, id.CalendarId, id.Id);
        }

        public override GoogleEventId GetId(GoogleEvent entity)
        {
            // An event whose Id is still default has no Google identity yet, so the result is null
            // rather than an id with an empty Id.
            return entity.Event.Id.IsDefault()
                ? null
                : new GoogleEventId
                {
                    CalendarId = entity.CalendarId,
                    Id = entity.Event.Id
                };
        }

        public override GoogleEventHeader GetEntityHeader(AccountBase account, GoogleEvent entity, bool isDeleteOperation)
        {
            // Only an event with a blank ICalUID that belongs to a series gets the UID from its
            // series event. The call is blocked on because this method is synchronous. Errors are
            // logged and swallowed, so the header is then built with the blank ICalUID.
            if (string.IsNullOrWhiteSpace(entity.Event.ICalUID)
                && !string.IsNullOrWhiteSpace(entity.Event.RecurringEventId))
            {
                try
                {
                    var tokenId = GetTokenId(account);
                    var icalUID = _googleCalendarApiService.GetICalUID(tokenId, entity.CalendarId, entity.Event.RecurringEventId).GetAwaiter().GetResult();
                    entity.Event.ICalUID = icalUID;
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "RecurringEventId {recurringEventId} Calendar Id {CalendarId}", entity.Event.RecurringEventId, entity.CalendarId);
                }
            }

            var eventHeader = entity.Event.ToEventHeader(entity.CalendarId);
            // The header is marked removed only when the caller says this is a delete.
            eventHeader.IsRemoved = isDeleteOperation;
            return eventHeader;
        }

        private static Guid GetTokenId(AccountBase account)
        {
            return ((GoogleAccount)account).Token.Id;
        }

        //for recurrence instance event
        private async Task ProcForGoogleRecurrenceInstanceEvent(GoogleEvent entity, string username)
        {
            var appointmentId = entity.RecurrenceId;
            // RecurrenceId is mapped to the series appointment id. Guid.Empty means none is known,
            // and the event is then sent with an empty Recurrence list instead.
            var recurrenceAppointmentId = await _calendarSyncService.GetAppointmentId(appointmentId);
            if (recurrenceAppointmentId != Guid.Empty)
            {
                var originalStartTime = await _calendarSyncService.GetOriginalStartTime(recurrenceAppointmentId);
                // DateTime.MinValue is taken to mean the start time could not be read, so the
                // instance cannot be placed and an ApplicationException is thrown.
                if (originalStartTime == DateTime.MinValue)
                    throw new ApplicationException($"无法获取Google Calendar 重复事件的OriginalStartTime");

                if (entity.Event.OriginalStartTime?.DateTime != null)
                {
                    // An unknown TimeZoneInfoId makes this lookup throw.
                    var myTimeZone = TimeZoneConverter.TZConvert.GetTimeZoneInfo(entity.TimeZoneInfoId);
                    var originalStartInEventZone = TimeZoneInfo.ConvertTimeFromUtc(originalStartTime, myTimeZone);
                    var oldStartTime = entity.Event.OriginalStartTime.DateTime.Value;
                    // The date is kept from the event's current OriginalStartTime, and the time of
                    // day is taken from the stored UTC start shown in the event's zone. For
                    // example, a stored 14:30 UTC in a UTC+8 zone gives 22:30:00 on the existing
                    // day. The result has Unspecified kind, so the next line reads it as
                    // event-zone time and converts it to server local time.
                    var newStartTime = new DateTime(oldStartTime.Year, oldStartTime.Month, oldStartTime.Day, originalStartInEventZone.Hour, originalStartInEventZone.Minute, originalStartInEventZone.Second);
                    entity.Event.OriginalStartTime.DateTime = TimeZoneInfo.ConvertTime(newStartTime, myTimeZone, TimeZoneInfo.Local);
                }

                // The series' Google event id is looked up per user email. Without it the instance
                // cannot be linked, so an ApplicationException is thrown.
                var googleEventId = _googleCalendarSyncEntityStateService.GetGoogleEventId(username, recurrenceAppointmentId);
                if (googleEventId == null)
                    throw new ApplicationException($"数据字典ObjectRelation没有找到Google Event和当前Recurrence Appointment Event的相关对应信息, Appointment Event Id {entity.RecurrenceId}");
                entity.Event.RecurringEventId = googleEventId.Id;
            }
            else
                entity.Event.Recurrence = new List<string>();
        }
    }
}
