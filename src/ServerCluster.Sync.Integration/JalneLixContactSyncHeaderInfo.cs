namespace PELDEBEX.ServerCluster.Sync.Integration;

/// <summary>
/// The product side's contact sync position: the newest change time loaded so far.
/// </summary>
[Serializable]
public class JalneLixContactSyncHeaderInfo
{
  public DateTime LastLoadMaxContactTimestamp { get; set; }
}
