namespace PELDEBEX.ServerCluster.Sync.Import;

/// <summary>
/// The outcome of the last sync of one pair of entities.
/// </summary>
public enum SyncEntityState
{
  None,
  Synced,
  CannotSync,
  Error
}
