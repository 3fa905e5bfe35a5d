using System;
using System.Collections.Generic;
using PELDEBEX.ServerCluster.Sync.Import;

namespace PELDEBEX.ServerCluster.Sync.Google
{
	/// <summary>
	/// Maps between Google event ids and JalneLix appointment ids, per username.
	/// </summary>
	public interface IGoogleCalendarSyncEntityStateService : ISyncEntityStateService<GoogleCalendarSyncEntityState>
    {
        /// <summary>
        /// Lookups are scoped by username, so the same JalneLix id under another user gives a
        /// different result.
        /// </summary>
        GoogleEventId GetGoogleEventId(string username, Guid jalneLixId);

        /// <summary>
        /// Reverse of GetGoogleEventId for the same username.
        /// </summary>
        Guid GetJalneLixAppointmentId(string username, GoogleEventId googleEventId);
        /// <summary>
        /// 删除Jalnelix端指定的同步本地数据
        /// </summary>
        void DeleteByJalneLixIds(string username, IList<Guid> jalnelixIds);
    }
}
