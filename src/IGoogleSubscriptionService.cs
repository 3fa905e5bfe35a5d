using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PELDEBEX.ServerCluster.Sync.Google
{
    /// <summary>
    /// 谷歌订阅类（取消订阅）
    /// </summary>
    public interface IGoogleSubscriptionService
    {
        /// <summary>
        /// 订阅日历
        /// </summary>
        /// <param name="googleTokenId">谷歌账户id</param>
        /// <param name="emailAddress">需订阅账户的邮箱地址</param>
        /// <param name="calendarId">需订阅的日历id</param>
        Task<(string watchId, string resourceId)> SubscribeCalendar(
            Guid googleTokenId, 
            string emailAddress, 
            string calendarId);

        /// <summary>
        /// 取消订阅日历
        /// </summary>
        /// <param name="googleTokenId">谷歌账户id</param>
        /// <param name="emailAddress">需订阅账户的邮箱地址</param>
        /// <param name="channelId">频道id</param>
        /// <param name="resourceId">资源id</param>
        Task UnsubscribeCalendar(
            Guid googleTokenId, 
            string emailAddress, 
            string channelId, 
            string resourceId);

        /// <summary>
        /// 取消订阅日历
        /// </summary>
        /// <param name="refreshToken">刷新令牌</param>
        /// <param name="emailAddress">需订阅账户的邮箱地址</param>
        /// <param name="channelId">频道id</param>
        /// <param name="resourceId">资源id</param>
        Task UnsubscribeCalendar(
            string refreshToken, 
            string emailAddress, 
            string channelId,
            string resourceId);

        /// <summary>
        /// 订阅邮件
        /// </summary>
        /// <param name="googleTokenId">谷歌账户id</param>
        /// <param name="topicName">订阅主体名字</param>
        Task SubscribeEmail(
            Guid googleTokenId, 
            string topicName, 
            IList<string> labelIds);

        /// <summary>
        /// 停止订阅邮件
        /// </summary>
        /// <param name="refreshToken">刷新令牌</param>
        /// <param name="emailAddress">邮箱地址</param>
        Task UnsubscribeEmail(
            string refreshToken, 
            string emailAddress);
    }
}
