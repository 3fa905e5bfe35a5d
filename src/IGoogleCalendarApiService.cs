using Google.Apis.Calendar.v3.Data;
using System;
using System.Threading.Tasks;

namespace PELDEBEX.ServerCluster.Sync.Google
{
    /// <summary>
    /// Calendar event operations, each scoped to one account by googleTokenId and one calendar by
    /// calendarId.
    /// </summary>
    public interface IGoogleCalendarApiService
    {
        /// <summary>
        /// 根据账户获取单个日历事件
        /// </summary>
        /// <param name="googleTokenId">账户ID</param>
        /// <param name="calendarId">日历ID</param>
        /// <param name="eventId">事件ID</param>
        Task<Event> Get(Guid googleTokenId, string calendarId, string eventId);

        /// <summary>
        /// 根据账户保存单个日历事件
        /// </summary>
        /// <param name="googleTokenId">账户ID</param>
        /// <param name="calendarId">日历ID</param>
        /// <param name="event">事件</param>
        Task<Event> Save(Guid googleTokenId, string calendarId, Event @event);

        /// <summary>
        /// 根据账户更新单个日历事件
        /// </summary>
        /// <param name="googleTokenId">账户ID</param>
        /// <param name="calendarId">日历ID</param>
        /// <param name="event">事件</param>
        Task<Event> Update(Guid googleTokenId, string calendarId, Event @event);

        /// <summary>
        /// 根据账户删除单个日历事件
        /// </summary>
        /// <param name="googleTokenId">账户ID</param>
        /// <param name="calendarId">日历ID</param>
        /// <param name="eventId">事件ID</param>
        Task Delete(Guid googleTokenId, string calendarId, string eventId);

        /// <summary>
        /// 同步拉取所有头信息
        /// </summary>
        /// <param name="googleTokenId">账户ID</param>
        /// <param name="calendarId">日历ID</param>
        /// <param name="nextSyncToken">下一次同步令牌</param>
        Task<SyncApiResult<Event>> LoadAllHeaders(Guid googleTokenId, string calendarId, string nextSyncToken = null);

        /// <summary>
        /// Returns the iCalendar UID of the event, which is separate from eventId.
        /// </summary>
        Task<string> GetICalUID(Guid googleTokenId, string calendarId, string eventId);
    }
}
