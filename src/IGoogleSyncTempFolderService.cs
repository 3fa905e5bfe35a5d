namespace PELDEBEX.ServerCluster.Sync.Google
{
    /// <summary>
    /// 谷歌同步临时文件夹类
    /// </summary>
    public interface IGoogleSyncTempFolderService
    {
        /// <summary>
        /// 返回该谷歌账户的临时文件夹
        /// </summary>
        /// <param name="username">账户名</param>
        string GetTempFolderPath(string username);

        /// <summary>
        /// 获取该谷歌账户下的指定文件夹下临时文件
        /// </summary>
        /// <param name="username">账户名</param>
        /// <param name="folderPath">文件夹路径</param>
        string GetRandomFileNameInFolder(string username, string fileExtension, string folderPath = null);
    }
}
