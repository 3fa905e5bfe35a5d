using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PELDEBEX.ServerCluster.Sync.Google
{   
    /// <summary>
    /// Jalnelix订阅类
    /// </summary>
    public interface IGoogleJalneLixSubscriptionService
    {
        /// <summary>
        /// 重新连接
        /// </summary>
        /// <param name="googleJalneLixSubscriptionInfo">系谷歌订阅信息</param>
        /// <param name="emailAddress">邮箱地址</param>
        /// <param name="listenerDic">监听事件</param>
        Task<bool> ReConnect(GoogleJalneLixSubscriptionInfo googleJalneLixSubscriptionInfo, string emailAddress, IDictionary<string, Action<ISet<string>>> listenerDic);
    }
}
