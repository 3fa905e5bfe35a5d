/*
 * Registers and cancels Google push notifications for calendars and Gmail mailboxes. Each method
 * gets a Calendar or Gmail client from the base class, either awaited from a stored token id or
 * built directly from a refresh token. It then runs a single watch or stop request and disposes
 * the client. Subscribing to a calendar returns the channel id and resource id that unsubscribing
 * later needs. Unsubscribe methods log and swallow failures, while subscribe methods let
 * exceptions reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Google.Apis.Calendar.v3.Data;
using Google.Apis.Gmail.v1.Data;
using Microsoft.Extensions.Logging;
using PELDEBEX.Utils.Common;
using Exception = System.Exception;

namespace PELDEBEX.ServerCluster.Sync.Google
{
    public class GoogleSubscriptionApiService : GoogleApiService, IGoogleSubscriptionApiService
    {
        private IEncryptService m_encryptService;

        public GoogleSubscriptionApiService(IGoogleAccountTokenProviderFactory googleAccountTokenProviderFactory, IGoogleAuthInfoService googleAuthInfoService, IEncryptService encryptService)
            : base(googleAccountTokenProviderFactory, googleAuthInfoService)
        {
            this.m_encryptService = encryptService;
        }

        public async Task<(string watchId, string resourceId)> SubscribeCalendar(Guid googleTokenId, string emailAddress, string calendarId)
        {
            // The channel token is an encrypted random value joined to the email address with a
            // colon; Google returns the channel token with each notification it sends.
            var tokenString = this.m_encryptService.Encrypt(RandomPassword.Generate(3));

            // A new Guid is generated on every call, so each subscription creates a distinct
            // channel rather than reusing an earlier one.
            var requestBody = new Channel
            {
                Id = Guid.NewGuid().ToString(),
                Type = "web_hook",
                Address = "https://sync.lanrotor.com/push/activeSync/google/calendarNotification",
                Token = $"{tokenString}:{emailAddress}"
            };

            using (var service = await this.CreateCalendarService(googleTokenId))
            {
                var result = await service.Events.Watch(requestBody, calendarId).ExecuteAsync();
                // Both values must be stored by the caller; UnsubscribeCalendar needs the same
                // channel id and resource id to stop this channel.
                return (result.Id, result.ResourceId);
            }
        }

        public async Task UnsubscribeCalendar(Guid googleTokenId, string emailAddress, string channelId, string resourceId)
        {
            try
            {
                var requestBody = new Channel
                {
                    Id = channelId,
                    ResourceId = resourceId
                };

                using (var service = await this.CreateCalendarService(googleTokenId))
                {
                    await service.Channels.Stop(requestBody).ExecuteAsync();
                }
            }
            catch (Exception ex)
            {
                this.m_logger.LogError(ex, "Handle Failed, {EmailAddress}", emailAddress);
            }
        }

        /// <summary>
        /// Same stop request as the overload above, but builds the calendar service synchronously
        /// from a refresh token instead of a stored token id.
        /// </summary>
        public async Task UnsubscribeCalendar(string refreshToken, string emailAddress, string channelId, string resourceId)
        {
            try
            {
                var requestBody = new Channel
                {
                    Id = channelId,
                    ResourceId = resourceId
                };

                using (var service = this.CreateCalendarService(refreshToken))
                {
                    await service.Channels.Stop(requestBody).ExecuteAsync();
                }
            }
            catch (Exception ex)
            {
                this.m_logger.LogError(ex, "Handle Failed, {EmailAddress}", emailAddress);
            }
        }

        /// <summary>
        /// https://developers.google.com/gmail/api/v1/reference/users/watch
        /// </summary>
        public async Task SubscribeEmail(Guid googleTokenId, string topicName, IList<string> labelIds)
        {
            using (var service = await this.CreateGmailService(googleTokenId))
            {
                var watchRequest = new WatchRequest
                {
                    TopicName = topicName,
                    LabelIds = labelIds
                };

                // The response from the watch call is not read, so nothing from it is returned or
                // stored here.
                await service.Users.Watch(watchRequest, GoogleContext.CurrentUserRequest).ExecuteAsync();
            }
        }

        public async Task UnsubscribeEmail(string refreshToken, string emailAddress)
        {
            try
            {
                using (var service = this.CreateGmailService(refreshToken))
                {
                    // The email address is passed as the Gmail user id whose watch is stopped.
                    await service.Users.Stop(emailAddress).ExecuteAsync();
                }
            }
            catch (Exception ex)
            {
                this.m_logger.LogError(ex, "Handle Failed, {EmailAddress}", emailAddress);
            }
        }
    }
}
