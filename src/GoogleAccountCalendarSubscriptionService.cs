/*
 * Keeps one push-notification subscription per configured calendar of a Google account alive and
 * persisted. Subscribe reconciles the previously stored map, keyed by calendar id, against the
 * account's current calendar folders. Unexpired entries are carried over, the others are created
 * afresh through the subscription service, and failures are stored as unsuccessful entries. The
 * new map is saved before any leftover old channel is stopped. OnAccountChanged drops the stored
 * record and stops every known channel, and the record key is derived from the account email.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

using PELDEBEX.ServerCluster.Module;
using PELDEBEX.ServerCluster.Sync.Import;
using PELDEBEX.ServerCluster.Sync.Integration;
using PELDEBEX.Utils.Common;

namespace PELDEBEX.ServerCluster.Sync.Google;

public class GoogleAccountCalendarSubscriptionService
(
    GoogleAccount googleAccount,
    IGoogleSubscriptionService googleSubscriptionService,
    ISyncPersistentService syncPersistentService,
    ISyncAccountEventService syncAccountEventService
) : GoogleAccountSubscriptionBaseService<IDictionary<string, GoogleCalendarSubscriptionInfo>>(googleAccount,
        syncPersistentService, syncAccountEventService),
    IGoogleAccountCalendarSubscriptionService
{
    private readonly IGoogleSubscriptionService m_googleSubscriptionService = googleSubscriptionService;

    public override string Name => Consts.GoogleAccountCalendarSubscriptionServiceName;

    /// <summary>
    /// Builds the replacement map from the previous one and mutates the caller's dictionary:
    /// carried-over entries are removed, so whatever is left afterwards is exactly the set of
    /// channels to stop.
    /// </summary>
    protected override async Task<IDictionary<string, GoogleCalendarSubscriptionInfo>> Subscribe(
        IDictionary<string, GoogleCalendarSubscriptionInfo>? subscriptionInfo)
    {
        IDictionary<string, GoogleCalendarSubscriptionInfo> googleSubscriptionInfoSaving = new Dictionary<string, GoogleCalendarSubscriptionInfo>();

        Guid accessTokenId = m_googleAccount.Token.Id;
        string email = m_googleAccount.EmailAddress;

        foreach (GoogleCalendarFolder googleCalendarFolder in m_googleAccount.Config.CalendarSyncFolders)
        {
            string calendarId = googleCalendarFolder.Id;

            try
            {
                GoogleCalendarSubscriptionInfo? googleCalendarSubscriptionInfoExists;

                // An entry is reused only when it exists for this calendar and IsExpired returns
                // false; an expired entry stays in subscriptionInfo and is therefore unsubscribed
                // after its replacement is created.
                if (subscriptionInfo is not null
                    && subscriptionInfo.TryGetValue(calendarId, out googleCalendarSubscriptionInfoExists)
                    && !IsExpired(googleCalendarSubscriptionInfoExists))
                {
                    googleSubscriptionInfoSaving[calendarId] = googleCalendarSubscriptionInfoExists;

                    subscriptionInfo.Remove(calendarId);

                    continue;
                }

                (string channelId, string resourceId) =
                    await m_googleSubscriptionService.SubscribeCalendar(accessTokenId, email, calendarId);

                m_logger.LogInformation(
                    "GoogleAccountCalendarSubscriptionService.Subscribe, Calendar subscribed, email: {email}, channelId {channelId}, resourceId: {resourceId}",
                    email, channelId, resourceId);

                // The UTC timestamp records when this channel was created.
                GoogleCalendarSubscriptionInfo googleCalendarSubscriptionInfo = new GoogleCalendarSubscriptionInfo
                {
                    IsSuccess = true,
                    LastCallDateTime = DateTime.UtcNow,
                    ChannelId = channelId,
                    ResourceId = resourceId
                };

                googleSubscriptionInfoSaving.Add(calendarId, googleCalendarSubscriptionInfo);
            }
            catch (Exception e)
            {
                // A failing calendar does not abort the loop; it is still saved, with IsSuccess
                // false and no channel ids, and the remaining calendars are still processed.
                m_logger.LogError(e, "GoogleAccountCalendarSubscriptionService.Subscribe, Subscribe error");

                GoogleCalendarSubscriptionInfo googleCalendarSubscriptionInfo = new GoogleCalendarSubscriptionInfo
                {
                    IsSuccess = false, ErrorMessage = e.Message
                };

                googleSubscriptionInfoSaving.Add(calendarId, googleCalendarSubscriptionInfo);
            }
        }

        // Saving happens before old channels are stopped, so the persisted record already points
        // at the new channels if an unsubscribe call throws.
        await SaveOrUpdateSubscription(googleSubscriptionInfoSaving);

        // What remains in subscriptionInfo are expired entries and entries for calendars no longer
        // in CalendarSyncFolders. Example: old map {A, B expired, C} with folders [A, B] reuses A
        // and resubscribes B, then unsubscribes the old B and C.
        foreach (GoogleCalendarSubscriptionInfo googleCalendarSubscriptionInfo in subscriptionInfo?.Values ?? new List<GoogleCalendarSubscriptionInfo>())
        {
            // Failed entries have no channel to stop, which is why the ids below are taken as
            // non-null only after this check.
            if (!googleCalendarSubscriptionInfo.IsSuccess) continue;

            string channelId = googleCalendarSubscriptionInfo.ChannelId!;
            string resourceId = googleCalendarSubscriptionInfo.ResourceId!;

            m_logger.LogInformation(
                "GoogleAccountCalendarSubscriptionService.Subscribe, Calendar unsubscribe, email: {email}, channelId {channelId}, resourceId: {resourceId}",
                email, channelId, resourceId);

            await m_googleSubscriptionService.UnsubscribeCalendar(accessTokenId, email, channelId, resourceId);
        }

        return googleSubscriptionInfoSaving;
    }

    protected override async Task OnAccountChanged(string refreshToken)
    {
        // The persisted record is removed first, then each in-memory channel in
        // m_googleSubscriptionInfo is stopped.
        await m_syncPersistentService.DeletePersistentData(GetSubscriptionKey());

        string email = m_googleAccount.EmailAddress;

        foreach (KeyValuePair<string, GoogleCalendarSubscriptionInfo> kvp in m_googleSubscriptionInfo ?? new Dictionary<string, GoogleCalendarSubscriptionInfo>())
        {
            string? channelId = kvp.Value.ChannelId;
            string? resourceId = kvp.Value.ResourceId;

            // Entries from failed subscriptions carry no ids and are skipped.
            if (channelId is null || resourceId is null) continue;

            m_logger.LogInformation(
                "GoogleAccountCalendarSubscriptionService.Subscribe, Calendar unsubscribe, email: {email}, channelId {channelId}, resourceId: {resourceId}",
                email, channelId, resourceId);

            // This call passes the supplied refresh token rather than the stored access token id
            // used in Subscribe.
            await m_googleSubscriptionService.UnsubscribeCalendar(refreshToken, email, channelId, resourceId);
        }
    }

    /// <summary>
    /// Gives one persisted record per account email address.
    /// </summary>
    protected override string GetSubscriptionKey() => Consts.PrefixOfSubscriptionKey + m_googleAccount.EmailAddress;
}
