using PELDEBEX.ServerCluster.Sync.Integration;

namespace PELDEBEX.ServerCluster.Sync.Import;

/// <summary>
/// Loads the outside system's changed headers from the position in the original info and writes
/// the new position into the updating info only; clears the original one when it had to load all.
/// </summary>
public interface ISyncExternalHeaderService<TExternalId, TExternalHeader, TExternalSyncHeaderInfo>
  where TExternalHeader : DefaultEntityHeaderBase<TExternalId>
{
  Task<IDictionary<TExternalId, TExternalHeader>> LoadAllExternalHeaders(AccountBase account,
    TExternalSyncHeaderInfo originalSyncHeaderInfo, TExternalSyncHeaderInfo updatingSyncHeaderInfo);

  IList<string> GetDistinctions(TExternalHeader externalHeader);
}
