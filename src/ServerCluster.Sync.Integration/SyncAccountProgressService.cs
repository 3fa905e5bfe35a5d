/*
 * Each instance is bound to one account id and writes every progress report as a debug log line
 * tagged with that id; reports are neither kept nor passed on.
 */
using Microsoft.Extensions.Logging;
using PELDEBEX.Utils.Common;

#nullable disable
namespace PELDEBEX.ServerCluster.Sync.Integration;

/// <summary>
/// Logs each progress report of an account's components.
/// </summary>
public class SyncAccountProgressService : ISyncAccountProgressService
{
  private static readonly ILogger Logger = AppLogger.CreateLogger(typeof(SyncAccountProgressService));
  private readonly Guid accountId;

  public SyncAccountProgressService(Guid accountId)
  {
    this.accountId = accountId;
  }

  public void Report(AsyncRequestProgress value)
  {
    // A null report is logged with null name and message instead of throwing.
    Logger.LogDebug("Account {accountId}: {name} {message}", accountId, value?.Name, value?.Message);
  }
}
