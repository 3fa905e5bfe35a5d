#nullable disable
namespace PELDEBEX.ServerCluster.Sync.Import;

/// <summary>
/// The stored sync position of one account and kind of entity: one header info per side, and
/// whether the account changed since the last pass (which makes the outside side load all).
/// </summary>
[Serializable]
public class DefaultSyncInfo<TJalneLixSyncHeaderInfo, TExternalSyncHeaderInfo>
  where TJalneLixSyncHeaderInfo : class, new()
  where TExternalSyncHeaderInfo : class, new()
{
  public TJalneLixSyncHeaderInfo JalneLixSyncHeaderInfo { get; set; } = new TJalneLixSyncHeaderInfo();
  public TExternalSyncHeaderInfo ExternalSyncHeaderInfo { get; set; } = new TExternalSyncHeaderInfo();
  public bool IsAccountChanged { get; set; }
}
