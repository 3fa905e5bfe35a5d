using Google.Apis.PeopleService.v1.Data;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PELDEBEX.ServerCluster.Sync.Google
{
    /// <summary>
    /// 谷歌联系人拉取类  
    /// </summary>
    public interface IGoogleContactApiService
    {
        /// <summary>
        /// 获取联系人
        /// </summary>
        /// <param name="googleTokenId">谷歌账户Id</param>
        /// <param name="personId">个人Id</param>
        Task<Person> Get(Guid googleTokenId, string personId);

        /// <summary>
        /// 创建联系人
        /// </summary>
        /// <param name="googleTokenId">谷歌账户Id</param>
        /// <param name="person">谷歌联系人对象</param>
        Task<Person> Save(Guid googleTokenId, Person person);

        /// <summary>
        /// 修改联系人
        /// </summary>
        /// <param name="googleTokenId">谷歌账户Id</param>
        /// <param name="person">谷歌联系人对象</param>
        Task<Person> Update(Guid googleTokenId, Person person);

        /// <summary>
        /// 删除联系人
        /// </summary>
        /// <param name="googleTokenId">谷歌账户Id</param>
        /// <param name="personId">个人Id</param>
        Task Delete(Guid googleTokenId, string personId);

        /// <summary>
        /// 全量获取联系人
        /// </summary>
        /// <param name="googleTokenId">谷歌账户Id</param>
        /// <param name="syncToken">同步令牌</param>
        Task<SyncApiResult<Person>> LoadAllHeaders(Guid googleTokenId, string syncToken = null);

        /// <summary>
        /// 获取联系人组
        /// </summary>
        /// <param name="googleTokenId">谷歌账户Id</param>
        Task<IList<ContactGroup>> LoadAllGroups(Guid googleTokenId);

        /// <summary>
        /// 获取联系人信息组
        /// </summary>
        /// <param name="googleTokenId">谷歌账户Id</param>
        Task<ContactGroup> GetOrCreateJalneLixGroup(Guid googleTokenId);

        /// <summary>
        /// 获取照片
        /// </summary>
        /// <param name="googleTokenId">谷歌账户Id</param>
        /// <param name="person">谷歌联系人对象</param>
        Task<byte[]> GetPhoto(Guid googleTokenId, Person person);

        /// <summary>
        /// 修改照片
        /// </summary>
        /// <param name="googleTokenId">谷歌账户Id</param>
        /// <param name="personId">联系人id</param>
        /// <param name="photoBytes">照片流</param>
        Task UpdatePhoto(Guid googleTokenId, string personId, byte[] photoBytes);

        /// <summary>
        /// 删除照片
        /// </summary>
        /// <param name="googleTokenId">谷歌账户Id</param>
        /// <param name="personId">联系人id</param>
        Task DeletePhoto(Guid googleTokenId, string personId);
    }
}
