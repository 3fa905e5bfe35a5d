/*
 * Gives each account id its own sink for progress reports.
 */
namespace PELDEBEX.ServerCluster.Sync.Integration;

public interface ISyncAccountProgressServiceFactory
{
  ISyncAccountProgressService Get(Guid accountId);
}
