namespace PELDEBEX.ServerCluster.Sync.Integration;

/// <summary>
/// A sync account was added, changed or deleted.
/// </summary>
public class AccountChangedEventArgs : EventArgs
{
  public AccountChangedEventArgs(AccountBase account, OperationType operationType)
  {
    Account = account;
    OperationType = operationType;
  }

  public AccountBase Account { get; }
  public OperationType OperationType { get; }
}
