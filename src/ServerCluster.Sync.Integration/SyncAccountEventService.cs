#nullable disable
namespace PELDEBEX.ServerCluster.Sync.Integration;

/// <summary>
/// The account events as a plain in-process event, raised on the caller's thread.
/// </summary>
public class SyncAccountEventService : ISyncAccountEventService
{
  public event EventHandler<AccountChangedEventArgs> AccountChangedEvent;

  public void OnAccountChanged(AccountBase account, OperationType operationType)
  {
    AccountChangedEvent?.Invoke(this, new AccountChangedEventArgs(account, operationType));
  }
}
