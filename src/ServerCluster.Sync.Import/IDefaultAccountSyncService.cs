namespace PELDEBEX.ServerCluster.Sync.Import;

/// <summary>
/// Runs one account's components until stopped.
/// </summary>
public interface IDefaultAccountSyncService
{
  Task Start();
  Task Stop();
}
