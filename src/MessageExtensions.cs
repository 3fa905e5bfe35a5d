/*
 * Maps a Gmail message to a sync header that is never marked removed, timed by the message's
 * internal date.
 */
using System;
using Google.Apis.Gmail.v1.Data;

namespace PELDEBEX.ServerCluster.Sync.Google
{
    public static class MessageExtensions
    {
        public static GoogleEmailHeader ToEmailHeader(this Message message)
        {
            // InternalDate is in epoch milliseconds; when it is absent, the current time is used.
            var timestamp = message.InternalDate ?? DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            return new GoogleEmailHeader
            {
                Id = message.Id,
                IsRemoved = false,
                Timestamp = DateTimeOffset.FromUnixTimeMilliseconds(timestamp).DateTime
            };
        }
    }
}
