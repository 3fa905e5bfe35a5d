using PELDEBEX.ServerCluster.Sync.Integration;

namespace PELDEBEX.ServerCluster.Sync.Import;

/// <summary>
/// Loads the product side's changed headers from the position in the original info and writes the
/// new position into the updating info only.
/// </summary>
public interface ISyncJalneLixHeaderService<TJalneLixId, TJalneLixHeader, TJalneLixSyncHeaderInfo>
  where TJalneLixHeader : DefaultEntityHeaderBase<TJalneLixId>
{
  Task<IDictionary<TJalneLixId, TJalneLixHeader>> LoadAllJalneLixHeaders(AccountBase account,
    TJalneLixSyncHeaderInfo originalBaseSyncHeaderInfo, TJalneLixSyncHeaderInfo updatingBaseSyncHeaderInfo);

  /// <summary>
  /// The keys that pair a header with an unpaired header of the other side.
  /// </summary>
  IList<string> GetDistinctions(TJalneLixHeader currentJalneLixHeader);
}
