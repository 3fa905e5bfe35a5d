/*
 * Each call creates a new logging progress service for the account.
 */
namespace PELDEBEX.ServerCluster.Sync.Integration;

public class SyncAccountProgressServiceFactory : ISyncAccountProgressServiceFactory
{
  public ISyncAccountProgressService Get(Guid accountId)
  {
    return new SyncAccountProgressService(accountId);
  }
}
