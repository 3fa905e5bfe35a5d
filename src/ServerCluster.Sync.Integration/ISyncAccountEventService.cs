namespace PELDEBEX.ServerCluster.Sync.Integration;

/// <summary>
/// Tells the sync services when the product changes a sync account.
/// </summary>
public interface ISyncAccountEventService
{
  event EventHandler<AccountChangedEventArgs> AccountChangedEvent;
}
