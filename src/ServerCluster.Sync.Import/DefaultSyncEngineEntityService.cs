/*
 * Decides, for one sync state that holds each side's current header and the timestamps recorded at
 * the last sync, which write to make, and then records the outcome. SyncEntity wraps Dispatch and
 * stores any failure other than cancellation on the state. Dispatch picks an add, update, delete
 * or relink path. Each path checks its account switch first, loads and converts the source entity,
 * and writes the target. It then ends in UpdateSyncEntityStateSyncInfo, MarkSyncEntityState or
 * DropSyncEntityState, which save or delete the state through the state service.
 */
using Microsoft.Extensions.Logging;
using PELDEBEX.ServerCluster.Sync.Integration;
using PELDEBEX.Utils.Common;

#nullable disable
namespace PELDEBEX.ServerCluster.Sync.Import;

/// <summary>
/// Carries a state's change to the other side ("...JalneLix" operations write the product) when the
/// account's switch allows, else marks it CannotSync and accepts it. When both sides changed, the newer
/// change wins (the product's on a tie). An error ends the pass.
/// </summary>
public abstract class DefaultSyncEngineEntityService<TJalneLixId, TJalneLixHeader, TJalneLixEntity, TExternalId, TExternalHeader,
    TExternalEntity, TSyncEntityState, TSyncInfo>
  : ISyncEngineEntityService<TJalneLixId, TExternalId, TSyncEntityState, TSyncInfo>
  where TJalneLixHeader : DefaultEntityHeaderBase<TJalneLixId>
  where TJalneLixEntity : class
  where TExternalHeader : DefaultEntityHeaderBase<TExternalId>
  where TExternalEntity : class
  where TSyncEntityState : DefaultSyncEntityState<TJalneLixId, TJalneLixHeader, TExternalId, TExternalHeader>, new()
  where TSyncInfo : class
{
  protected readonly ILogger m_logger;
  protected readonly ISyncAccountInfoService m_accountInfoService;
  protected readonly ISyncJalneLixEntityService<TJalneLixId, TJalneLixHeader, TJalneLixEntity> m_syncJalneLixEntityService;
  protected readonly ISyncExternalEntityService<TExternalId, TExternalHeader, TExternalEntity> m_syncExternalEntityService;
  protected readonly ISyncEngineConvertService<TJalneLixEntity, TExternalEntity> m_syncEngineConvertService;
  protected readonly ISyncEngineEntityStateService<TJalneLixId, TExternalId, TSyncEntityState, TSyncInfo> m_syncEngineEntityStateService;

  protected DefaultSyncEngineEntityService(ISyncAccountInfoService accountInfoService,
    ISyncJalneLixEntityService<TJalneLixId, TJalneLixHeader, TJalneLixEntity> syncJalneLixEntityService,
    ISyncExternalEntityService<TExternalId, TExternalHeader, TExternalEntity> syncExternalEntityService,
    ISyncEngineConvertService<TJalneLixEntity, TExternalEntity> syncEngineConvertService,
    ISyncEngineEntityStateService<TJalneLixId, TExternalId, TSyncEntityState, TSyncInfo> syncEngineEntityStateService)
  {
    // The logger is created for the runtime subclass type, so entries carry the concrete service's
    // name.
    m_logger = AppLogger.CreateLogger(GetType());
    m_accountInfoService = accountInfoService;
    m_syncJalneLixEntityService = syncJalneLixEntityService;
    m_syncExternalEntityService = syncExternalEntityService;
    m_syncEngineConvertService = syncEngineConvertService;
    m_syncEngineEntityStateService = syncEngineEntityStateService;
  }

  protected AccountBase Account { get; private set; }
  protected abstract string ExternalSourceName { get; }
  protected abstract string GetDisplayName(TJalneLixEntity jalneLixEntity);
  protected abstract string GetDisplayName(TExternalEntity externalEntity);

  /// <summary>
  /// Must run before SyncEntity, because every switch and entity service call takes Account, which
  /// stays null until then; syncInfo is not kept.
  /// </summary>
  public async Task Init(AccountBase account, TSyncInfo syncInfo)
  {
    Account = account;
    await m_syncEngineConvertService.Init(account);
  }

  public async Task SyncEntity(TSyncEntityState syncEntityState, IExtendProgress<AsyncRequestProgress> progress, CancellationToken token)
  {
    try
    {
      await Dispatch(syncEntityState, progress, token);
    }
    catch (Exception e) when (!(e is OperationCanceledException))
    {
      m_logger.LogError(e, "{Source} sync of state {RealId} failed", ExternalSourceName, syncEntityState.RealId);
      syncEntityState.State = SyncEntityState.Error;
      syncEntityState.ErrorMessage = e.Message;
      // The state is saved with its message before the rethrow, so the error stays on record even
      // though the caller's pass stops.
      await m_syncEngineEntityStateService.Save(syncEntityState);
      throw;
    }
  }

  private async Task Dispatch(TSyncEntityState s, IExtendProgress<AsyncRequestProgress> progress, CancellationToken token)
  {
    var jalneLix = s.CurrentJalneLixHeader;
    var external = s.CurrentExternalHeader;
    // A side counts as changed when its header is present and is either removed or stamped
    // differently from the last sync; for example, a header stamped 10:05 against a recorded 10:00
    // is changed.
    var isJalneLixChanged = jalneLix != null && (jalneLix.IsRemoved || Utc(jalneLix.Timestamp) != Utc(s.LastSyncJalneLixTimestamp));
    var isExternalChanged = external != null && (external.IsRemoved || Utc(external.Timestamp) != Utc(s.LastSyncExternalTimestamp));
    // Both sides are missing or removed, so nothing is left to sync and the state is dropped; a
    // null header counts as removed in this test.
    if ((jalneLix?.IsRemoved ?? true) && (external?.IsRemoved ?? true))
    {
      await DropSyncEntityState(s);
    }
    else if (jalneLix == null || external == null)
    {
      if (external == null && isJalneLixChanged) await AddToExternal(s, progress, token);
      if (jalneLix == null && isExternalChanged) await AddToJalneLix(s, progress, token);
    }
    else if (isJalneLixChanged && (!isExternalChanged || Utc(jalneLix.Timestamp) >= Utc(external.Timestamp)))
    {
      // A removal on the winning side becomes a delete on the other side. An edit against a
      // removed other side is added there again through Relink; anything else becomes an update.
      if (jalneLix.IsRemoved) await DeleteFromExternal(s, progress, token);
      else if (external.IsRemoved) await Relink(s, true, progress, token);
      else await UpdateToExternal(s, progress, token);
    }
    else if (isExternalChanged)
    {
      if (external.IsRemoved) await DeleteFromJalneLix(s, progress, token);
      else if (jalneLix.IsRemoved) await Relink(s, false, progress, token);
      else await UpdateToJalneLix(s, progress, token);
    }
  }

  /// <summary>
  /// The newer side changed while the other side deleted its entity: the change is added again there.
  /// </summary>
  private Task Relink(TSyncEntityState s, bool toExternal, IExtendProgress<AsyncRequestProgress> progress, CancellationToken token)
  {
    // The removed side's header is cleared first, so a refused add leaves the state without that
    // side instead of holding a removed header.
    if (toExternal)
    {
      s.CurrentExternalHeader = null;
      return AddToExternal(s, progress, token);
    }
    s.CurrentJalneLixHeader = null;
    return AddToJalneLix(s, progress, token);
  }

  private async Task AddToJalneLix(TSyncEntityState syncEntityState, IExtendProgress<AsyncRequestProgress> progress, CancellationToken token)
  {
    // Each path starts with its switch. On a refusal the state is marked CannotSync and the
    // external change is accepted: its timestamp is stored as synced, or its removed header is
    // unlinked, so the same change is not acted on again.
    if (!m_accountInfoService.IsEntityAddFromExternalEnabled(Account))
    {
      await MarkSyncEntityState(syncEntityState, true, SyncEntityState.CannotSync, true, false, false);
      return;
    }
    // A null load means the external entity disappeared after its header was loaded; with no
    // product entity either, the state is dropped.
    var externalEntity = await LoadExternalEntity(syncEntityState, progress, token);
    if (externalEntity == null)
    {
      await DropSyncEntityState(syncEntityState);
      return;
    }
    // The value returned by Save, not the converted entity, is what the product header recorded
    // below is built from.
    var jalneLixEntity = await m_syncJalneLixEntityService.Save(Account, await m_syncEngineConvertService.ConvertExternalToJalneLix(externalEntity));
    m_logger.LogInformation("Added {Name} from {Source}", GetDisplayName(externalEntity), ExternalSourceName);
    // isJalneLixChanged true rebuilds the product header from the saved entity, and
    // isExternalChanged false keeps the current external header.
    await UpdateSyncEntityStateSyncInfo(syncEntityState, jalneLixEntity, true, externalEntity, false, false);
  }

  protected virtual async Task UpdateToJalneLix(TSyncEntityState syncEntityState, IExtendProgress<AsyncRequestProgress> progress, CancellationToken token)
  {
    if (!m_accountInfoService.IsEntityUpdateFromExternalEnabled(Account))
    {
      await MarkSyncEntityState(syncEntityState, true, SyncEntityState.CannotSync, true, false, false);
      return;
    }
    var externalEntity = await LoadExternalEntity(syncEntityState, progress, token);
    // The external entity is gone although its header was current, so the header is flagged as
    // removed and the change turns into a product delete, which checks its own switch.
    if (externalEntity == null)
    {
      syncEntityState.CurrentExternalHeader.IsRemoved = true;
      await DeleteFromJalneLix(syncEntityState, progress, token);
      return;
    }
    var jalneLixEntity = await LoadJalneLixEntity(syncEntityState, token);
    // A product entity that has since vanished is saved anew from the external one; otherwise the
    // converter fills the loaded entity, which is then updated in place.
    jalneLixEntity = jalneLixEntity == null
      ? await m_syncJalneLixEntityService.Save(Account, await m_syncEngineConvertService.ConvertExternalToJalneLix(externalEntity))
      : await m_syncJalneLixEntityService.Update(Account, await m_syncEngineConvertService.ConvertExternalToJalneLix(externalEntity, jalneLixEntity));
    m_logger.LogInformation("Updated {Name} from {Source}", GetDisplayName(externalEntity), ExternalSourceName);
    await UpdateSyncEntityStateSyncInfo(syncEntityState, jalneLixEntity, true, externalEntity, false, false);
  }

  protected virtual async Task DeleteFromJalneLix(TSyncEntityState syncEntityState, IExtendProgress<AsyncRequestProgress> progress, CancellationToken token)
  {
    if (!m_accountInfoService.IsEntityDeleteFromExternalEnabled(Account))
    {
      await MarkSyncEntityState(syncEntityState, true, SyncEntityState.CannotSync, true, false, false);
      return;
    }
    // Uses the product header's id; both callers reach this point with a current product header.
    await m_syncJalneLixEntityService.Delete(Account, syncEntityState.CurrentJalneLixHeader.Id);
    m_logger.LogInformation("Deleted {Id} as in {Source}", syncEntityState.CurrentJalneLixHeader.Id, ExternalSourceName);
    await UpdateSyncEntityStateSyncInfo(syncEntityState, null, true, null, false, true);
  }

  private async Task AddToExternal(TSyncEntityState syncEntityState, IExtendProgress<AsyncRequestProgress> progress, CancellationToken token)
  {
    if (!m_accountInfoService.IsEntityAddFromJalneLixEnabled(Account))
    {
      // Mirror of the external-side refusal: isExternalChange false accepts the product side,
      // storing its timestamp or unlinking its removed header.
      await MarkSyncEntityState(syncEntityState, false, SyncEntityState.CannotSync, true, false, false);
      return;
    }
    var jalneLixEntity = await LoadJalneLixEntity(syncEntityState, token);
    if (jalneLixEntity == null)
    {
      await DropSyncEntityState(syncEntityState);
      return;
    }
    // The entity returned by the external service is what GetExternalHeader turns into the stored
    // external header.
    var externalEntity = await m_syncExternalEntityService.Save(Account, await m_syncEngineConvertService.ConvertJalneLixToExternal(jalneLixEntity));
    m_logger.LogInformation("Added {Name} to {Source}", GetDisplayName(jalneLixEntity), ExternalSourceName);
    await UpdateSyncEntityStateSyncInfo(syncEntityState, jalneLixEntity, false, externalEntity, true, false);
  }

  private async Task UpdateToExternal(TSyncEntityState syncEntityState, IExtendProgress<AsyncRequestProgress> progress, CancellationToken token)
  {
    if (!m_accountInfoService.IsEntityUpdateFromJalneLixEnabled(Account))
    {
      await MarkSyncEntityState(syncEntityState, false, SyncEntityState.CannotSync, true, false, false);
      return;
    }
    var jalneLixEntity = await LoadJalneLixEntity(syncEntityState, token);
    if (jalneLixEntity == null)
    {
      // The product entity is gone although its header was current, so the header is flagged as
      // removed and the change becomes a delete on the outside, under its own switch.
      syncEntityState.CurrentJalneLixHeader.IsRemoved = true;
      await DeleteFromExternal(syncEntityState, progress, token);
      return;
    }
    var externalEntity = await LoadExternalEntity(syncEntityState, progress, token);
    // A missing external entity is created again; otherwise the write goes through the overridable
    // UpdateExternalEntity.
    externalEntity = externalEntity == null
      ? await m_syncExternalEntityService.Save(Account, await m_syncEngineConvertService.ConvertJalneLixToExternal(jalneLixEntity))
      : await UpdateExternalEntity(syncEntityState, await m_syncEngineConvertService.ConvertJalneLixToExternal(jalneLixEntity, externalEntity));
    m_logger.LogInformation("Updated {Name} in {Source}", GetDisplayName(jalneLixEntity), ExternalSourceName);
    await UpdateSyncEntityStateSyncInfo(syncEntityState, jalneLixEntity, false, externalEntity, true, false);
  }

  private async Task DeleteFromExternal(TSyncEntityState syncEntityState, IExtendProgress<AsyncRequestProgress> progress, CancellationToken token)
  {
    if (!m_accountInfoService.IsEntityDeleteFromJalneLixEnabled(Account))
    {
      await MarkSyncEntityState(syncEntityState, false, SyncEntityState.CannotSync, true, false, false);
      return;
    }
    // Goes through the overridable DeleteExternalEntity with the current external id.
    await DeleteExternalEntity(syncEntityState, syncEntityState.CurrentExternalHeader.Id);
    m_logger.LogInformation("Deleted {Id} in {Source}", syncEntityState.CurrentExternalHeader.Id, ExternalSourceName);
    await UpdateSyncEntityStateSyncInfo(syncEntityState, null, false, null, true, true);
  }

  protected virtual Task<TExternalEntity> LoadExternalEntity(TSyncEntityState syncEntityState)
  {
    return m_syncExternalEntityService.Get(Account, syncEntityState.CurrentExternalHeader.Id);
  }

  /// <summary>
  /// Every load in this class uses this overload, which checks cancellation and then delegates, so
  /// overriding either overload changes all external loads.
  /// </summary>
  protected virtual Task<TExternalEntity> LoadExternalEntity(TSyncEntityState syncEntityState, IExtendProgress<AsyncRequestProgress> progress, CancellationToken token)
  {
    token.ThrowIfCancellationRequested();
    return LoadExternalEntity(syncEntityState);
  }

  protected virtual Task<TExternalEntity> UpdateExternalEntity(TSyncEntityState syncEntityState, TExternalEntity externalEntity)
  {
    return m_syncExternalEntityService.Update(Account, externalEntity);
  }

  protected virtual Task DeleteExternalEntity(TSyncEntityState syncEntityState, TExternalId externalId)
  {
    return m_syncExternalEntityService.Delete(Account, externalId);
  }

  private Task<TJalneLixEntity> LoadJalneLixEntity(TSyncEntityState syncEntityState, CancellationToken token)
  {
    // Throws before loading if cancellation was requested, and SyncEntity lets that exception
    // through without marking the state.
    token.ThrowIfCancellationRequested();
    return m_syncJalneLixEntityService.Get(Account, syncEntityState.CurrentJalneLixHeader.Id);
  }

  protected virtual (TExternalHeader ExternalHeader, bool IsExternalChanged) GetExternalHeader(TSyncEntityState syncEntityState,
    TExternalEntity externalEntity, bool isExternalChanged, bool isDeleteOperation)
  {
    // A written external entity yields a fresh header from the service; otherwise the stored
    // header is reused and, on a delete, flagged as removed in place rather than on a copy. The
    // flag returned tells which of the two was used.
    if (isExternalChanged && externalEntity != null)
      return (m_syncExternalEntityService.GetEntityHeader(Account, externalEntity, isDeleteOperation), true);
    var header = syncEntityState.CurrentExternalHeader;
    header.IsRemoved |= isDeleteOperation;
    return (header, false);
  }

  /// <summary>
  /// Records a written pair: both headers as they now stand become the synced ones; a delete drops
  /// the state.
  /// </summary>
  protected virtual async Task UpdateSyncEntityStateSyncInfo(TSyncEntityState syncEntityState, TJalneLixEntity jalneLixEntity, bool isJalneLixChanged,
    TExternalEntity externalEntity, bool isExternalChanged, bool isDeleteOperation)
  {
    if (isDeleteOperation)
    {
      await DropSyncEntityState(syncEntityState);
      return;
    }
    // The product header is rebuilt only when this call wrote the product side. Both resulting
    // timestamps become the synced ones, so on the next pass neither side counts as changed until
    // it moves again.
    var jalneLixHeader = isJalneLixChanged && jalneLixEntity != null
      ? m_syncJalneLixEntityService.GetEntityHeader(Account, jalneLixEntity, false) : syncEntityState.CurrentJalneLixHeader;
    var (externalHeader, _) = GetExternalHeader(syncEntityState, externalEntity, isExternalChanged, false);
    syncEntityState.CurrentJalneLixHeader = jalneLixHeader;
    syncEntityState.CurrentExternalHeader = externalHeader;
    syncEntityState.LastSyncJalneLixTimestamp = jalneLixHeader.Timestamp;
    syncEntityState.LastSyncExternalTimestamp = externalHeader.Timestamp;
    syncEntityState.State = SyncEntityState.Synced;
    syncEntityState.ErrorMessage = null;
    syncEntityState.LastSyncTime = System.DateTime.UtcNow;
    await m_syncEngineEntityStateService.Save(syncEntityState);
  }

  /// <summary>
  /// Sets the state's outcome without writing either side. An accepted change counts as synced: a
  /// changed side's time becomes the synced one, a removed side is unlinked.
  /// </summary>
  protected async Task MarkSyncEntityState(TSyncEntityState syncEntityState, bool isExternalChange, SyncEntityState state,
    bool isAcceptChange, bool isJalneLixChanged, bool isExternalChanged)
  {
    syncEntityState.State = state;
    syncEntityState.LastSyncTime = System.DateTime.UtcNow;
    // isAcceptChange applies to the side named by isExternalChange, while the two changed flags
    // force a side in regardless. For example, a refused add to the product passes
    // isExternalChange true, so only the external side is accepted.
    if ((isAcceptChange && !isExternalChange) || isJalneLixChanged)
    {
      if (syncEntityState.CurrentJalneLixHeader?.IsRemoved == true) syncEntityState.CurrentJalneLixHeader = null;
      else if (syncEntityState.CurrentJalneLixHeader != null) syncEntityState.LastSyncJalneLixTimestamp = syncEntityState.CurrentJalneLixHeader.Timestamp;
    }
    if ((isAcceptChange && isExternalChange) || isExternalChanged)
    {
      if (syncEntityState.CurrentExternalHeader?.IsRemoved == true) syncEntityState.CurrentExternalHeader = null;
      else if (syncEntityState.CurrentExternalHeader != null) syncEntityState.LastSyncExternalTimestamp = syncEntityState.CurrentExternalHeader.Timestamp;
    }
    // Once both headers are gone, the record is deleted instead of saved.
    if (syncEntityState.CurrentJalneLixHeader == null && syncEntityState.CurrentExternalHeader == null) await DropSyncEntityState(syncEntityState);
    else await m_syncEngineEntityStateService.Save(syncEntityState);
  }

  private async Task DropSyncEntityState(TSyncEntityState syncEntityState)
  {
    // States with an empty RealId, which the state service's Save treats as new, are not deleted
    // from the store.
    if (syncEntityState.RealId != Guid.Empty) await m_syncEngineEntityStateService.DeleteByRealId(syncEntityState.RealId);
  }

  /// <summary>
  /// Times are compared in UTC: a stored time comes back from JSON as UTC, a loaded one may be local.
  /// </summary>
  private static System.DateTime Utc(System.DateTime value)
  {
    // Utc and Unspecified values pass through unchanged; for example, a Local 12:00 in a UTC+2
    // zone becomes 10:00 and then equals a stored 10:00 UTC.
    return value.Kind == DateTimeKind.Local ? value.ToUniversalTime() : value;
  }
}
