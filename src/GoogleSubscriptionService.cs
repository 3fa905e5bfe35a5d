/*
 * Acts as a thin pass-through over the injected subscription API service. Each method forwards its
 * arguments unchanged and returns that service's task, so results and errors come straight from
 * it. Calendar watches are created with a token id and can be ended with either a token id or a
 * refresh token. Email watches are created with a token id, a topic name and label ids, and are
 * ended with a refresh token and an email address.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PELDEBEX.ServerCluster.Server.Config;

namespace PELDEBEX.ServerCluster.Sync.Google
{
    public class GoogleSubscriptionService : IGoogleSubscriptionService
    {
        private IGoogleSubscriptionApiService _googleSubscriptionApiService;

        public GoogleSubscriptionService(IGoogleSubscriptionApiService googleSubscriptionApiService)
        {
            _googleSubscriptionApiService = googleSubscriptionApiService;
        }
        /// <summary>
        /// Returns the channel id and resource id that must both be passed back to unsubscribe the
        /// calendar.
        /// </summary>
        public Task<(string watchId, string resourceId)> SubscribeCalendar(Guid googleTokenId, string emailAddress, string calendarId)
        {
            return _googleSubscriptionApiService.SubscribeCalendar(googleTokenId, emailAddress, calendarId);
        }

        public Task UnsubscribeCalendar(Guid googleTokenId, string emailAddress, string channelId, string resourceId)
        {
            return _googleSubscriptionApiService.UnsubscribeCalendar(googleTokenId, emailAddress, channelId, resourceId);
        }

        /// <summary>
        /// This overload takes a raw refresh token in place of the token id to end a calendar
        /// watch.
        /// </summary>
        public Task UnsubscribeCalendar(string refreshToken, string emailAddress, string channelId, string resourceId)
        {
            return _googleSubscriptionApiService.UnsubscribeCalendar(refreshToken, emailAddress, channelId, resourceId);
        }

        /// <summary>
        /// Unlike the calendar methods, this one takes no email address; the label ids are passed
        /// on as given.
        /// </summary>
        public Task SubscribeEmail(Guid googleTokenId, string topicName, IList<string> labelIds)
        {
            return _googleSubscriptionApiService.SubscribeEmail(googleTokenId, topicName, labelIds);
        }

        public Task UnsubscribeEmail(string refreshToken, string emailAddress)
        {
            return _googleSubscriptionApiService.UnsubscribeEmail(refreshToken, emailAddress);
        }
    }
}
