using System.Collections.Generic;
using System.Threading.Tasks;
using Google.Apis.Calendar.v3.Data;
using Google.Apis.Gmail.v1.Data;

namespace PELDEBEX.ServerCluster.Sync.Google
{
    /// <summary>
    /// 谷歌账号信息类
    /// </summary>
    public interface IGoogleAccountInfoApiService
    {
        /// <summary>
        /// 获取收件箱发件数信息
        /// </summary>
        Task<Label> GetInboxLabel(string refreshToken);

        /// <summary>
        /// 获取账号展示名称
        /// </summary>
        Task<string> GetUserDisplayName(string refreshToken);

        /// <summary>
        /// 获取账号下的所有日历
        /// </summary>
        Task<IList<CalendarListEntry>> LoadAllCalendars(string refreshToken);

        /// <summary>
        /// 获取账号下的所有邮箱标签
        /// </summary>
        Task<IList<Label>> LoadAllEmailLabels(string refreshToken);
    }
}
