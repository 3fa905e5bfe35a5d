/*
 * Subscription record for a calendar push channel, adding the channel and resource ids that
 * stopping it requires.
 */
using System;

namespace PELDEBEX.ServerCluster.Sync.Google
{
    [Serializable]
    public class GoogleCalendarSubscriptionInfo : GoogleSubscriptionInfo
    {        
        public string ChannelId { get; set; }
        public string ResourceId { get; set; }
    }
}
