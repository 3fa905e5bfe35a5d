/*
 * Builds the list of sync states to act on in one pass. It loads the changed headers of both sides
 * and attaches them to the states found by id. It then pairs the remaining new headers with each
 * other, or with half-linked states, by matching distinction strings, and creates states for the
 * rest. Init copies the saved positions so that the loads advance only the copies, and
 * CommitSyncHeaderInfos writes the copies back. The id lookups come from the state service, so
 * that service must be initialized for the account first.
 */
using Microsoft.Extensions.Logging;
using PELDEBEX.ServerCluster.Sync.Integration;
using PELDEBEX.Utils.Common;
using PELDEBEX.Utils.Json;

#nullable disable
namespace PELDEBEX.ServerCluster.Sync.Import;

/// <summary>
/// Loads both sides' changed headers (the outside side in full after an account change), joins
/// them to the stored states, pairs unlinked headers by their distinctions and, after a full load,
/// takes states whose entity was not returned as removed on that side.
/// </summary>
public abstract class DefaultSyncEngineHeaderService<TJalneLixId, TJalneLixHeader, TExternalId, TExternalHeader,
    TSyncEntityState, TJalneLixSyncHeaderInfo, TExternalSyncHeaderInfo, TSyncInfo>
  : ISyncEngineHeaderService<TJalneLixId, TExternalId, TSyncEntityState, TSyncInfo>
  where TJalneLixHeader : DefaultEntityHeaderBase<TJalneLixId>
  where TExternalHeader : DefaultEntityHeaderBase<TExternalId>
  where TSyncEntityState : DefaultSyncEntityState<TJalneLixId, TJalneLixHeader, TExternalId, TExternalHeader>, new()
  where TJalneLixSyncHeaderInfo : class, new()
  where TExternalSyncHeaderInfo : class, new()
  where TSyncInfo : DefaultSyncInfo<TJalneLixSyncHeaderInfo, TExternalSyncHeaderInfo>, new()
{
  protected readonly ILogger m_logger;
  protected readonly ISyncJalneLixHeaderService<TJalneLixId, TJalneLixHeader, TJalneLixSyncHeaderInfo> m_syncJalneLixHeaderService;
  protected readonly ISyncExternalHeaderService<TExternalId, TExternalHeader, TExternalSyncHeaderInfo> m_syncExternalHeaderService;
  protected readonly ISyncEngineEntityStateService<TJalneLixId, TExternalId, TSyncEntityState, TSyncInfo> m_syncEngineEntityStateService;
  /// <summary>
  /// Set during LoadChangedSyncEntityStates and read by LoadAllUnPaired, which skips the extra full
  /// load of the outside side when it was already loaded in full.
  /// </summary>
  private bool m_isExternalLoadAll;

  protected DefaultSyncEngineHeaderService(ISyncJalneLixHeaderService<TJalneLixId, TJalneLixHeader, TJalneLixSyncHeaderInfo> syncJalneLixHeaderService,
    ISyncExternalHeaderService<TExternalId, TExternalHeader, TExternalSyncHeaderInfo> syncExternalHeaderService,
    ISyncEngineEntityStateService<TJalneLixId, TExternalId, TSyncEntityState, TSyncInfo> syncEngineEntityStateService)
  {
    m_logger = AppLogger.CreateLogger(GetType());
    m_syncJalneLixHeaderService = syncJalneLixHeaderService;
    m_syncExternalHeaderService = syncExternalHeaderService;
    m_syncEngineEntityStateService = syncEngineEntityStateService;
  }

  protected abstract string AccountType { get; }
  protected AccountBase Account { get; private set; }
  private TSyncInfo OriginalSyncInfo { get; set; }
  private TJalneLixSyncHeaderInfo UpdatingJalneLixSyncHeaderInfo { get; set; }
  private TExternalSyncHeaderInfo UpdatingExternalSyncHeaderInfo { get; set; }

  public Task Init(AccountBase account, TSyncInfo syncInfo)
  {
    Account = account;
    OriginalSyncInfo = syncInfo;
    // After an account change the outside side starts again from nothing, which loads it all.
    if (syncInfo.IsAccountChanged) syncInfo.ExternalSyncHeaderInfo = new TExternalSyncHeaderInfo();
    // The JSON round trip gives independent copies, so the loads can advance them while the
    // originals still describe where this pass started.
    UpdatingJalneLixSyncHeaderInfo = syncInfo.JalneLixSyncHeaderInfo.ToJson().FromJson<TJalneLixSyncHeaderInfo>();
    UpdatingExternalSyncHeaderInfo = syncInfo.ExternalSyncHeaderInfo.ToJson().FromJson<TExternalSyncHeaderInfo>();
    return Task.CompletedTask;
  }

  public async Task<IList<TSyncEntityState>> LoadChangedSyncEntityStates(IExtendProgress<AsyncRequestProgress> progress, CancellationToken token)
  {
    var jalneLixHeaders = await m_syncJalneLixHeaderService.LoadAllJalneLixHeaders(Account, OriginalSyncInfo.JalneLixSyncHeaderInfo, UpdatingJalneLixSyncHeaderInfo);
    token.ThrowIfCancellationRequested();
    var externalHeaders = await LoadAllExternalUpdatedHeaders();
    token.ThrowIfCancellationRequested();
    // Read after the loads: a load that had to start from nothing clears the original position.
    m_isExternalLoadAll = IsExternalLoadAll(OriginalSyncInfo.ExternalSyncHeaderInfo);
    await LoadAllUnPaired(jalneLixHeaders, externalHeaders);

    var result = new List<TSyncEntityState>();
    // Reference equality keeps a state from being listed twice, for example when both of its
    // headers changed, even if the state type overrides Equals.
    var added = new HashSet<object>(new SameInstance());
    void Add(TSyncEntityState state)
    {
      if (added.Add(state)) result.Add(state);
    }

    // Headers without a state go on to pairing unless they are removed; a removed header that was
    // never linked is ignored.
    var unpairedJalneLix = new List<TJalneLixHeader>();
    foreach (var header in jalneLixHeaders.Values)
    {
      var state = m_syncEngineEntityStateService.GetByJalneLixId(header.Id);
      if (state != null)
      {
        // The fresh header replaces the stored one on the state object itself, and Dispatch
        // compares it with the last-synced timestamps.
        state.CurrentJalneLixHeader = header;
        Add(state);
      }
      else if (!header.IsRemoved) unpairedJalneLix.Add(header);
    }
    var unpairedExternal = new List<TExternalHeader>();
    foreach (var header in externalHeaders.Values)
    {
      var state = m_syncEngineEntityStateService.GetByExternalId(header.Id);
      // Goes through the overridable UpdateExternalHeader, which by default only sets the current
      // external header.
      if (state != null) Add(UpdateExternalHeader(state, header));
      else if (!header.IsRemoved) unpairedExternal.Add(header);
    }

    // An unlinked header pairs with a new header of the other side, else with a stored state that
    // holds only the other side, when their distinctions meet.
    var externalKeys = unpairedExternal.ToDictionary(e => e, e => Keys(m_syncExternalHeaderService.GetDistinctions(e)), new SameInstance());
    foreach (var header in unpairedJalneLix)
    {
      var keys = Keys(m_syncJalneLixHeaderService.GetDistinctions(header));
      // A header with no usable distinctions never pairs and always gets a new state. A match
      // takes the first unpaired external header in load order, which is then removed so that it
      // pairs only once.
      var match = keys.Count == 0 ? null : unpairedExternal.FirstOrDefault(e => externalKeys[e].Overlaps(keys));
      // The fallback is a stored state holding only a live external header, such as one that
      // MarkSyncEntityState left without its product header.
      var state = match != null || keys.Count == 0 ? null : m_syncEngineEntityStateService.GetAll().FirstOrDefault(e => e.CurrentJalneLixHeader == null
        && e.CurrentExternalHeader?.IsRemoved == false && Keys(m_syncExternalHeaderService.GetDistinctions(e.CurrentExternalHeader)).Overlaps(keys));
      state ??= m_syncEngineEntityStateService.CreateNewSyncEntityState();
      state.CurrentJalneLixHeader = header;
      if (match != null)
      {
        unpairedExternal.Remove(match);
        state.CurrentExternalHeader = match;
      }
      Add(state);
    }
    // External headers that are still unmatched try the reverse fallback, a stored state holding
    // only a live product header, before a new state is made.
    foreach (var header in unpairedExternal)
    {
      var keys = Keys(m_syncExternalHeaderService.GetDistinctions(header));
      var state = keys.Count == 0 ? null : m_syncEngineEntityStateService.GetAll().FirstOrDefault(e => e.CurrentExternalHeader == null
        && e.CurrentJalneLixHeader?.IsRemoved == false && Keys(m_syncJalneLixHeaderService.GetDistinctions(e.CurrentJalneLixHeader)).Overlaps(keys));
      state ??= m_syncEngineEntityStateService.CreateNewSyncEntityState();
      state.CurrentExternalHeader = header;
      Add(state);
    }

    // A full load returns every entity there is: a linked one it did not return was removed.
    foreach (var state in m_syncEngineEntityStateService.GetAll().ToList())
    {
      // A header the full load did not return is flagged as removed in place, so Dispatch treats
      // it as a deletion on the outside; states already in the result are not added again.
      if (m_isExternalLoadAll && state.CurrentExternalHeader != null && !externalHeaders.ContainsKey(state.CurrentExternalHeader.Id))
      {
        state.CurrentExternalHeader.IsRemoved = true;
        Add(state);
      }
    }
    m_logger.LogInformation("{AccountType} account {AccountId}: {Count} changed (full load of the outside side: {ExternalLoadAll})",
      AccountType, Account.Id, result.Count, m_isExternalLoadAll);
    return result;
  }

  /// <summary>
  /// Until this runs, the sync info keeps the positions this pass started from; it stores the
  /// copies made by Init, as advanced by the loads.
  /// </summary>
  public void CommitSyncHeaderInfos(TSyncInfo syncInfo)
  {
    syncInfo.JalneLixSyncHeaderInfo = UpdatingJalneLixSyncHeaderInfo;
    syncInfo.ExternalSyncHeaderInfo = UpdatingExternalSyncHeaderInfo;
  }

  protected virtual Task<IDictionary<TExternalId, TExternalHeader>> LoadAllExternalUpdatedHeaders()
  {
    return m_syncExternalHeaderService.LoadAllExternalHeaders(Account, OriginalSyncInfo.ExternalSyncHeaderInfo, UpdatingExternalSyncHeaderInfo);
  }

  /// <summary>
  /// When one side has a new header with distinctions and the other side only loaded its changes,
  /// loads all of the other side (the position left alone) so the new header can find its pair.
  /// </summary>
  protected virtual async Task LoadAllUnPaired(IDictionary<TJalneLixId, TJalneLixHeader> jalneLixUpdatedHeaders,
    IDictionary<TExternalId, TExternalHeader> externalUpdatedHeaders)
  {
    // The extra load starts from fresh infos, so it returns everything without moving the kept
    // positions. Only unlinked, live headers not already loaded are added. For example, one new
    // product header with a distinction, after an outside load of three changes, pulls in every
    // unlinked outside header.
    if (!m_isExternalLoadAll && jalneLixUpdatedHeaders.Values.Any(e => !e.IsRemoved && m_syncEngineEntityStateService.GetByJalneLixId(e.Id) == null
          && Keys(m_syncJalneLixHeaderService.GetDistinctions(e)).Count > 0))
    {
      var all = await m_syncExternalHeaderService.LoadAllExternalHeaders(Account, new TExternalSyncHeaderInfo(), new TExternalSyncHeaderInfo());
      foreach (var header in all.Values.Where(e => !e.IsRemoved && !externalUpdatedHeaders.ContainsKey(e.Id) && m_syncEngineEntityStateService.GetByExternalId(e.Id) == null))
        externalUpdatedHeaders.Add(header.Id, header);
    }
    // This check always runs, even after the first branch added headers; those headers are
    // unlinked and trigger a full product load when they have distinctions.
    if (externalUpdatedHeaders.Values.Any(e => !e.IsRemoved && m_syncEngineEntityStateService.GetByExternalId(e.Id) == null
          && Keys(m_syncExternalHeaderService.GetDistinctions(e)).Count > 0))
    {
      var all = await m_syncJalneLixHeaderService.LoadAllJalneLixHeaders(Account, new TJalneLixSyncHeaderInfo(), new TJalneLixSyncHeaderInfo());
      foreach (var header in all.Values.Where(e => !e.IsRemoved && !jalneLixUpdatedHeaders.ContainsKey(e.Id) && m_syncEngineEntityStateService.GetByJalneLixId(e.Id) == null))
        jalneLixUpdatedHeaders.Add(header.Id, header);
    }
  }

  protected virtual TSyncEntityState UpdateExternalHeader(TSyncEntityState originalEntityState, TExternalHeader externalHeader)
  {
    originalEntityState.CurrentExternalHeader = externalHeader;
    return originalEntityState;
  }

  protected abstract bool IsExternalLoadAll(TExternalSyncHeaderInfo externalSyncHeaderInfo);

  private static HashSet<string> Keys(IList<string> distinctions)
  {
    return new HashSet<string>((distinctions ?? new List<string>()).Where(e => !string.IsNullOrWhiteSpace(e)).Select(e => e.Trim()),
      StringComparer.OrdinalIgnoreCase);
  }

  private sealed class SameInstance : IEqualityComparer<object>
  {
    public new bool Equals(object x, object y) => ReferenceEquals(x, y);
    public int GetHashCode(object obj) => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(obj);
  }
}
