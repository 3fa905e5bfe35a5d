/*
 * Pairs one batch of synced items with the token for the next incremental sync. Both values are
 * set only by the constructor, which keeps them without null checks.
 */
using System.Collections.Generic;

namespace PELDEBEX.ServerCluster.Sync.Google
{
    public class SyncApiResult<T>
    {
        private readonly IList<T> m_data;
        private readonly string m_nextSyncToken;

        public SyncApiResult(IList<T> data, string nextSyncToken)
        {
            this.m_data = data;
            this.m_nextSyncToken = nextSyncToken;
        }

        /// <summary>
        /// Returns the same list reference that was passed in, so changes to that list are visible
        /// here.
        /// </summary>
        public IList<T> Data => this.m_data;
        public string NextSyncToken => this.m_nextSyncToken;
    }
}
