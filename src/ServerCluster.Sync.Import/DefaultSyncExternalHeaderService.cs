/*
 * Abstract base for loading the outside side's headers. Subclasses supply the load and get the
 * protected clock; by default a header has no pairing keys.
 */
using PELDEBEX.ServerCluster.Sync.Integration;
using PELDEBEX.Utils.Common;

namespace PELDEBEX.ServerCluster.Sync.Import;

public abstract class DefaultSyncExternalHeaderService<TExternalId, TExternalHeader, TExternalSyncHeaderInfo>
  : ISyncExternalHeaderService<TExternalId, TExternalHeader, TExternalSyncHeaderInfo>
  where TExternalHeader : DefaultEntityHeaderBase<TExternalId>
{
  protected readonly IDateTime m_dateTime;

  protected DefaultSyncExternalHeaderService(IDateTime dateTime)
  {
    m_dateTime = dateTime;
  }

  public abstract Task<IDictionary<TExternalId, TExternalHeader>> LoadAllExternalHeaders(AccountBase account,
    TExternalSyncHeaderInfo originalSyncHeaderInfo, TExternalSyncHeaderInfo updatingSyncHeaderInfo);

  /// <summary>
  /// The default gives no keys and returns a new list on each call, so callers may change it;
  /// override it to supply keys.
  /// </summary>
  public virtual IList<string> GetDistinctions(TExternalHeader externalHeader)
  {
    return new List<string>();
  }
}
