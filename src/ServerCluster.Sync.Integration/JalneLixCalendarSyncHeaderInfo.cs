namespace PELDEBEX.ServerCluster.Sync.Integration;

/// <summary>
/// The product side's calendar sync position: the newest change time loaded so far.
/// </summary>
[Serializable]
public class JalneLixCalendarSyncHeaderInfo
{
  public DateTime LastLoadMaxCalendarTimestamp { get; set; }
}
