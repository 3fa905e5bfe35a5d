/*
 * Subscription record for a Gmail watch, holding the label ids the watch was limited to.
 */
using System;
using System.Collections.Generic;

namespace PELDEBEX.ServerCluster.Sync.Google
{
    [Serializable]
    public class GoogleEmailSubscriptionInfo : GoogleSubscriptionInfo
    {
        public IList<string> LabelIds;

        public GoogleEmailSubscriptionInfo()
        {
            // Starts as an empty list, so LabelIds is not null unless it is reassigned.
            this.LabelIds = new List<string>();
        }
    }
}
