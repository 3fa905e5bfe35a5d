namespace PELDEBEX.ServerCluster.Sync.Google
{
    /// <summary>
    /// JalneLix信息类    
    /// </summary>
    public interface IGoogleJalneLixInfoService
    {
        /// <summary>
        /// 返回JalneLix的地址
        /// </summary>
        string JalneLixAddress { get; }

        /// <summary>
        /// 发布订阅的topic名称
        /// </summary>
        string TopicName { get; }

           }
}
