using System.Collections.Concurrent;
using Microsoft.Extensions.Logging;
using PELDEBEX.ServerCluster.Sync.Integration;
using PELDEBEX.Utils.Common;

#nullable disable
namespace PELDEBEX.ServerCluster.Sync.Import;

/// <summary>
/// Runs a pass for an account when its switch allows: reads the stored sync info, runs a fresh
/// engine and stores the new sync info only when the pass succeeded. One pass at a time per account.
/// Sync is implemented explicitly so that subclasses can still reach the Sync namespace.
/// </summary>
public abstract class DefaultSyncService<TJalneLixSyncHeaderInfo, TExternalSyncHeaderInfo, TSyncInfo> : ISyncService
  where TJalneLixSyncHeaderInfo : class, new()
  where TExternalSyncHeaderInfo : class, new()
  where TSyncInfo : DefaultSyncInfo<TJalneLixSyncHeaderInfo, TExternalSyncHeaderInfo>, new()
{
  private readonly ConcurrentDictionary<Guid, SemaphoreSlim> m_accountLocks = new ConcurrentDictionary<Guid, SemaphoreSlim>();
  protected readonly ILogger m_logger;
  protected readonly ISyncEngineServiceFactory<TSyncInfo> m_syncEngineServiceFactory;
  protected readonly ISyncAccountInfoService m_syncAccountInfoService;

  protected DefaultSyncService(ISyncEngineServiceFactory<TSyncInfo> syncEngineServiceFactory, ISyncAccountInfoService syncAccountInfoService)
  {
    m_logger = AppLogger.CreateLogger(GetType());
    m_syncEngineServiceFactory = syncEngineServiceFactory;
    m_syncAccountInfoService = syncAccountInfoService;
  }

  protected abstract Task<TSyncInfo> GetBaseSyncInfo(AccountBase account);
  protected abstract Task UpdateSyncInfo(AccountBase account, TSyncInfo syncInfo);
  protected abstract string GetEntityTypeName();

  async Task ISyncService.Sync(AccountBase account, IExtendProgress<AsyncRequestProgress> progress, CancellationToken token)
  {
    if (!m_syncAccountInfoService.IsEntitySyncEnabled(account))
    {
      m_logger.LogDebug("{Type} sync is off for account {AccountId}", GetEntityTypeName(), account.Id);
      return;
    }
    var accountLock = m_accountLocks.GetOrAdd(account.Id, _ => new SemaphoreSlim(1, 1));
    await accountLock.WaitAsync(token);
    try
    {
      var syncInfo = await GetBaseSyncInfo(account);
      var engine = await m_syncEngineServiceFactory.Create();
      syncInfo = await engine.Sync(account, syncInfo, progress, token);
      await UpdateSyncInfo(account, syncInfo);
      m_logger.LogInformation("{Type} sync of account {AccountId} done", GetEntityTypeName(), account.Id);
    }
    finally
    {
      accountLock.Release();
    }
  }
}
