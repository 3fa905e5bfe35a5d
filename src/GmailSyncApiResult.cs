/*
 * Holds a page of Gmail messages together with the optional history id returned alongside them,
 * both kept exactly as passed to the constructor, null included.
 */
using System.Collections.Generic;
using Google.Apis.Gmail.v1.Data;

namespace PELDEBEX.ServerCluster.Sync.Google
{
    public class GmailSyncApiResult
    {
        private readonly IList<Message> _messages;
        private readonly ulong? _historyId;

        public GmailSyncApiResult(IList<Message> messages, ulong? historyId)
        {
            _messages = messages;
            _historyId = historyId;
        }

        public IList<Message> Messages => _messages;

        public ulong? HistoryId => _historyId;
    }
}
