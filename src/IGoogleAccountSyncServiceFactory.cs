using System.Collections.Generic;
using System.Threading.Tasks;

namespace PELDEBEX.ServerCluster.Sync.Google
{
    /// <summary>
    /// Google账户工厂接口
    /// </summary>
    public interface IGoogleAccountSyncServiceFactory
    {
        /// <summary>
        /// 刷新Google账户数据
        /// </summary>
        Task RefreshGoogleAccount(IList<Module.GoogleAccount> accounts);
    }
}
