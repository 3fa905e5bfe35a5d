using System;
using PELDEBEX.ServerCluster.Sync.Import;

namespace PELDEBEX.ServerCluster.Sync.Google
{
	public interface IGoogleEmailSyncEntityStateService : ISyncEntityStateService<GoogleEmailSyncEntityState>
    {
        /// <summary>
        /// Links a Google email id to an JalneLix email record, keeping the email timestamp with it.
        /// </summary>
        void LinkedToGoogleEmail(string accountEmailAddress, string googleId, Guid jalneLixEmailId, DateTime emailTimestamp);
    }
}
