/*
 * Keeps an in-memory copy of an account's stored sync states for one pass, indexed by each side's
 * id, and writes every change through to the underlying store. Init clears whatever an earlier
 * pass left and reloads. Save and DeleteByRealId update the store, the list and both indexes
 * together, so GetAll and the id lookups reflect writes made during the pass.
 */
using Microsoft.Extensions.Logging;
using PELDEBEX.ServerCluster.Sync.Integration;
using PELDEBEX.Utils.Common;

#nullable disable
namespace PELDEBEX.ServerCluster.Sync.Import;

/// <summary>
/// Loads the account's states once per pass and keeps them indexed by both sides' ids. Default ids
/// are not indexed, and of two states with one id the first is kept.
/// </summary>
public abstract class DefaultSyncEngineEntityStateService<TJalneLixId, TJalneLixHeader, TExternalId, TExternalHeader,
    TSyncEntityState, TJalneLixSyncHeaderInfo, TExternalSyncHeaderInfo, TSyncInfo>
  : ISyncEngineEntityStateService<TJalneLixId, TExternalId, TSyncEntityState, TSyncInfo>
  where TJalneLixHeader : DefaultEntityHeaderBase<TJalneLixId>
  where TExternalHeader : DefaultEntityHeaderBase<TExternalId>
  where TSyncEntityState : DefaultSyncEntityState<TJalneLixId, TJalneLixHeader, TExternalId, TExternalHeader>, new()
  where TJalneLixSyncHeaderInfo : class, new()
  where TExternalSyncHeaderInfo : class, new()
  where TSyncInfo : DefaultSyncInfo<TJalneLixSyncHeaderInfo, TExternalSyncHeaderInfo>, new()
{
  private static readonly ILogger Logger = AppLogger.CreateLogger(typeof(DefaultSyncEngineEntityStateService<,,,,,,,>));
  protected readonly ISyncEntityStateService<TSyncEntityState> m_syncEntityStateService;
  private readonly List<TSyncEntityState> m_states = new List<TSyncEntityState>();
  private readonly Dictionary<TJalneLixId, TSyncEntityState> m_byJalneLixId = new Dictionary<TJalneLixId, TSyncEntityState>();
  private readonly Dictionary<TExternalId, TSyncEntityState> m_byExternalId = new Dictionary<TExternalId, TSyncEntityState>();

  protected DefaultSyncEngineEntityStateService(ISyncEntityStateService<TSyncEntityState> syncEntityStateService)
  {
    m_syncEntityStateService = syncEntityStateService;
  }

  protected AccountBase Account { get; private set; }

  public Task Init(AccountBase account, TSyncInfo syncInfo)
  {
    Account = account;
    m_states.Clear();
    m_byJalneLixId.Clear();
    m_byExternalId.Clear();
    foreach (var state in m_syncEntityStateService.LoadAll(account))
    {
      m_states.Add(state);
      Index(state, false);
    }
    return Task.CompletedTask;
  }

  public virtual TSyncEntityState CreateNewSyncEntityState()
  {
    // A new state starts as None and is neither listed nor indexed until it is saved.
    return new TSyncEntityState { State = SyncEntityState.None };
  }

  public TSyncEntityState GetByJalneLixId(TJalneLixId jalneLixId)
  {
    return m_byJalneLixId.TryGetValue(jalneLixId, out var state) ? state : null;
  }

  public TSyncEntityState GetByExternalId(TExternalId externalId)
  {
    return m_byExternalId.TryGetValue(externalId, out var state) ? state : null;
  }

  public IReadOnlyCollection<TSyncEntityState> GetAll()
  {
    // Returns the live list, so a caller that saves or deletes while iterating must copy it first.
    return m_states;
  }

  public Task Save(TSyncEntityState syncEntityState)
  {
    // Tested before the store call; only a state with an empty RealId on entry is appended, so
    // saving a listed state again does not add it twice.
    var isNew = syncEntityState.RealId == Guid.Empty;
    m_syncEntityStateService.SaveOrUpdate(Account, syncEntityState);
    if (isNew) m_states.Add(syncEntityState);
    // Indexing with replace true lets a saved state take over its ids from any other state that
    // held them.
    Index(syncEntityState, true);
    return Task.CompletedTask;
  }

  public Task DeleteByRealId(Guid realId)
  {
    m_syncEntityStateService.DeleteByRealId(Account, realId);
    // ToList copies the matches because the loop removes from m_states.
    foreach (var state in m_states.Where(e => e.RealId == realId).ToList())
    {
      m_states.Remove(state);
      Remove(m_byJalneLixId, state.CurrentJalneLixHeader, state);
      Remove(m_byExternalId, state.CurrentExternalHeader, state);
    }
    return Task.CompletedTask;
  }

  private void Index(TSyncEntityState state, bool replace)
  {
    Add(m_byJalneLixId, state.CurrentJalneLixHeader, state, replace);
    Add(m_byExternalId, state.CurrentExternalHeader, state, replace);
  }

  private static void Add<TId>(Dictionary<TId, TSyncEntityState> index, DefaultEntityHeaderBase<TId> header, TSyncEntityState state, bool replace)
  {
    // Null headers and default ids are skipped, so such a state can be reached only through
    // GetAll.
    if (header == null || header.Id.IsDefault()) return;
    if (!replace && index.ContainsKey(header.Id))
    {
      Logger.LogWarning("Sync state {RealId} shares id {Id} with another state and is not indexed by it", state.RealId, header.Id);
      return;
    }
    index[header.Id] = state;
  }

  private static void Remove<TId>(Dictionary<TId, TSyncEntityState> index, DefaultEntityHeaderBase<TId> header, TSyncEntityState state)
  {
    // An index entry is removed only while it still points to this very state, so a different
    // state that took the id keeps its entry.
    if (header != null && !header.Id.IsDefault() && index.TryGetValue(header.Id, out var indexed) && ReferenceEquals(indexed, state))
      index.Remove(header.Id);
  }
}
