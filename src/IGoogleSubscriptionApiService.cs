/*
 * Declares the Google API calls for calendar and email push subscriptions. SubscribeCalendar
 * returns a watch id and a resource id. Keep the resource id, because both UnsubscribeCalendar
 * overloads need it along with a channel id.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PELDEBEX.ServerCluster.Sync.Google
{
    public interface IGoogleSubscriptionApiService
    {
        Task<(string watchId, string resourceId)> SubscribeCalendar(
            Guid googleTokenId, 
            string emailAddress, 
            string calendarId);

        Task UnsubscribeCalendar(
            Guid googleTokenId, 
            string emailAddress, 
            string channelId, 
            string resourceId);
        /// <summary>
        /// Overload that takes a refresh token instead of the account token id.
        /// </summary>
        Task UnsubscribeCalendar(
            string refreshToken, 
            string emailAddress, 
            string channelId, 
            string resourceId);

        Task SubscribeEmail(
            Guid googleTokenId, 
            string topicName, 
            IList<string> labelIds);

        Task UnsubscribeEmail(
            string refreshToken, 
            string emailAddress);
    }
}
