/*
 * Drives one pass through three collaborators that all get the same account and sync info in Init,
 * with the state service first. Progress is reported once before loading and once per state,
 * counting from one. The token is checked only before each state, so a cancel stops between
 * entities, not inside one. Any exception or cancel means CommitSyncHeaderInfos is never reached,
 * so a failed pass never moves the position on. The instance passed in is the one returned.
 */
using PELDEBEX.ServerCluster.Sync.Integration;

#nullable disable
namespace PELDEBEX.ServerCluster.Sync.Import;

/// <summary>
/// Runs a pass: prepares the state, header and entity services, loads the changed states, syncs
/// each in load order and only then commits the new position into the sync info.
/// </summary>
public abstract class DefaultSyncEngineService<TJalneLixId, TJalneLixHeader, TExternalId, TExternalHeader,
    TSyncEntityState, TJalneLixSyncHeaderInfo, TExternalSyncHeaderInfo, TSyncInfo>
  : ISyncEngineService<TSyncInfo>
  where TJalneLixHeader : DefaultEntityHeaderBase<TJalneLixId>
  where TExternalHeader : DefaultEntityHeaderBase<TExternalId>
  where TSyncEntityState : DefaultSyncEntityState<TJalneLixId, TJalneLixHeader, TExternalId, TExternalHeader>, new()
  where TJalneLixSyncHeaderInfo : class, new()
  where TExternalSyncHeaderInfo : class, new()
  where TSyncInfo : DefaultSyncInfo<TJalneLixSyncHeaderInfo, TExternalSyncHeaderInfo>, new()
{
  private readonly ISyncEngineEntityStateService<TJalneLixId, TExternalId, TSyncEntityState, TSyncInfo> m_syncEngineEntityStateService;
  private readonly ISyncEngineHeaderService<TJalneLixId, TExternalId, TSyncEntityState, TSyncInfo> m_syncEngineHeaderService;
  private readonly ISyncEngineEntityService<TJalneLixId, TExternalId, TSyncEntityState, TSyncInfo> m_syncEngineEntityService;

  protected DefaultSyncEngineService(ISyncEngineEntityStateService<TJalneLixId, TExternalId, TSyncEntityState, TSyncInfo> syncEngineEntityStateService,
    ISyncEngineHeaderService<TJalneLixId, TExternalId, TSyncEntityState, TSyncInfo> syncEngineHeaderService,
    ISyncEngineEntityService<TJalneLixId, TExternalId, TSyncEntityState, TSyncInfo> syncEngineEntityService)
  {
    m_syncEngineEntityStateService = syncEngineEntityStateService;
    m_syncEngineHeaderService = syncEngineHeaderService;
    m_syncEngineEntityService = syncEngineEntityService;
  }

  /// <summary>
  /// Used only to label progress: Name is EntityType, and the message reads "Loading " followed by
  /// EntityTypePlural.
  /// </summary>
  protected abstract string EntityType { get; }
  protected abstract string EntityTypePlural { get; }

  /// <summary>
  /// Implemented explicitly, so it can be called only through ISyncEngineService, which is how
  /// DefaultSyncService calls it.
  /// </summary>
  async Task<TSyncInfo> ISyncEngineService<TSyncInfo>.Sync(AccountBase account, TSyncInfo syncInfo,
    IExtendProgress<AsyncRequestProgress> progress, CancellationToken token)
  {
    await m_syncEngineEntityStateService.Init(account, syncInfo);
    await m_syncEngineHeaderService.Init(account, syncInfo);
    await m_syncEngineEntityService.Init(account, syncInfo);
    progress?.Report(new AsyncRequestProgress { Name = EntityType, Message = $"Loading {EntityTypePlural}" });
    // The order of this list is the order in which entities are synced.
    var states = await m_syncEngineHeaderService.LoadChangedSyncEntityStates(progress, token);
    for (var i = 0; i < states.Count; i++)
    {
      token.ThrowIfCancellationRequested();
      // With 3 states and a plural of "contacts", the messages are 1/3 contacts, 2/3 contacts, 3/3
      // contacts.
      progress?.Report(new AsyncRequestProgress { Name = EntityType, Message = $"{i + 1}/{states.Count} {EntityTypePlural}" });
      await m_syncEngineEntityService.SyncEntity(states[i], progress, token);
    }
    // Not awaited because the commit is synchronous; it updates the same syncInfo that is returned
    // below.
    m_syncEngineHeaderService.CommitSyncHeaderInfos(syncInfo);
    return syncInfo;
  }
}
