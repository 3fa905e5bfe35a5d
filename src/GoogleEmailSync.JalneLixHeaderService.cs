/*
 * Supplies the internal-side header list for Google email sync, which is always empty, so the sync
 * sees no internal email headers to compare against the external ones.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PELDEBEX.ServerCluster.Module;
using PELDEBEX.ServerCluster.Sync.Import;
using PELDEBEX.ServerCluster.Sync.Integration;

namespace PELDEBEX.ServerCluster.Sync.Google
{
    public class GoogleEmailSyncJalneLixHeaderService :
        DefaultSyncJalneLixHeaderService<System.Guid, JalneLixEmailHeader, JalneLixEmailSyncHeaderInfo>,
        IGoogleEmailSyncJalneLixHeaderService
    {
        public override async Task<IDictionary<System.Guid, JalneLixEmailHeader>> LoadAllJalneLixHeaders(
            AccountBase account,
            JalneLixEmailSyncHeaderInfo originalBaseSyncHeaderInfo,
            JalneLixEmailSyncHeaderInfo updatingBaseSyncHeaderInfo)
        {
            // Completes at once, and a fresh empty dictionary is returned on every call, so
            // callers can add to it without affecting later calls.
            await Task.CompletedTask;
            // For now no header is returned because we don't have any information about "mobile" emails
            return new Dictionary<Guid, JalneLixEmailHeader>();
        }
    }
}
