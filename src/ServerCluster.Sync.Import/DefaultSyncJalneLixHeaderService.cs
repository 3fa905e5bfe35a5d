/*
 * Abstract base for loading the product side's headers; only the load must be written by
 * subclasses.
 */
using PELDEBEX.ServerCluster.Sync.Integration;

namespace PELDEBEX.ServerCluster.Sync.Import;

public abstract class DefaultSyncJalneLixHeaderService<TJalneLixId, TJalneLixHeader, TJalneLixSyncHeaderInfo>
  : ISyncJalneLixHeaderService<TJalneLixId, TJalneLixHeader, TJalneLixSyncHeaderInfo>
  where TJalneLixHeader : DefaultEntityHeaderBase<TJalneLixId>
{
  public abstract Task<IDictionary<TJalneLixId, TJalneLixHeader>> LoadAllJalneLixHeaders(AccountBase account,
    TJalneLixSyncHeaderInfo originalBaseSyncHeaderInfo, TJalneLixSyncHeaderInfo updatingBaseSyncHeaderInfo);

  /// <summary>
  /// By default there are no pairing keys, returned in a new list on each call; override to add
  /// keys.
  /// </summary>
  public virtual IList<string> GetDistinctions(TJalneLixHeader currentJalneLixHeader)
  {
    return new List<string>();
  }
}
