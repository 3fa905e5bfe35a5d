/*
 * Declares a disposable email send component with a single Init entry point.
 */
using System;

namespace PELDEBEX.ServerCluster.Sync.Google
{
    public interface IGoogleAccountEmailSendService:IDisposable
    {
        /// <summary>
        /// 开启栏目发送线程，仅在程序启动和重新上线时使用
        /// </summary>
        void Init();
    }
}
