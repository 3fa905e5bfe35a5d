using Google.Apis.Gmail.v1.Data;
using System;
using System.Threading.Tasks;

namespace PELDEBEX.ServerCluster.Sync.Google
{    
    /// <summary>
    /// 谷歌邮件拉取类    
    /// </summary>
    public interface IGoogleEmailApiService
    {
        /// <summary>
        /// 根据谷歌账户Id和邮件id读取指定邮件对象
        /// </summary>
        /// <param name="googleTokenId">谷歌账户Id</param>
        /// <param name="id">谷歌Id</param>
        Task<Message> Get(Guid googleTokenId, string id);

        /// <summary>
        /// 根据时间戳读取该谷歌账户下所有邮件后的新邮件集合
        /// </summary>
        /// <param name="googleTokenId">谷歌账户Id</param>
        /// <param name="after">根据时间戳时间获取新邮件</param>
        Task<GmailSyncApiResult> LoadAllHeaders(Guid googleTokenId, DateTime after);

        /// <summary>
        /// 根据指定历史邮件id开始读取之后的新邮件集合
        /// </summary>
        /// <param name="googleTokenId">谷歌账户Id</param>
        /// <param name="startHistoryId">指定的历史邮件的id</param>
        Task<GmailSyncApiResult> LoadAllNewHeaders(Guid googleTokenId, ulong? startHistoryId);        

        /// <summary>
        /// Sends an already built Gmail message through the given account.
        /// </summary>
        Task SendEmail(Guid googleTokenId, Message message);
    }
}
