using System;

namespace PELDEBEX.ServerCluster.Sync.Google
{
    /// <summary>
    /// 谷歌账号事件处理类
    /// </summary>
    public interface IGoogleAccountEventService
    {
        /// <summary>
        /// Subscribers run when TriggerCalendarSyncEvent is called.
        /// </summary>
        event Action CalendarSyncEvent;

        /// <summary>
        /// 日历变更事件
        /// </summary>
        void TriggerCalendarSyncEvent();

        /// <summary>
        /// Subscribers run when TriggerEmailSyncEvent is called.
        /// </summary>
        event Action EmailSyncEvent;

        /// <summary>
        /// 邮件变更事件
        /// </summary>
        void TriggerEmailSyncEvent();
    }
}
