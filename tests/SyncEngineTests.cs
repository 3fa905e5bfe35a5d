/*
 * Runs the generic sync engine against two in-memory sides and checks the visible names on both
 * sides after whole passes. The sides, the switches and the account are fields of the test, so
 * each engine that Factory builds for a pass works on the same lists. Each engine gets one
 * EngineState, which its header and entity services share. Service keeps the sync info as a JSON
 * string, which a test can compare across a failed pass. A new data folder per test instance gives
 * each test an empty state table.
 */
using PELDEBEX.ServerCluster.Object;
using PELDEBEX.ServerCluster.Server.Config;
using PELDEBEX.ServerCluster.Sync.Import;
using PELDEBEX.ServerCluster.Sync.Integration;
using PELDEBEX.Utils.Json;

namespace PELDEBEX.ServerCluster.Sync.Google.Tests;

/// <summary>
/// The engine's rules (pairing, direction switches, conflicts, commit only after a whole pass, full
/// loads) on a small in-memory domain: two sides holding named items with an email each, the
/// states in an ObjectDao table of a test data folder.
/// </summary>
public class SyncEngineTests
{
  private readonly Side<JItem> jalneLix = new Side<JItem>();
  private readonly Side<EItem> external = new Side<EItem>();
  private readonly Switches switches = new Switches();
  private readonly Service service;
  /// <summary>
  /// Version is raised inside a test so that GetBaseSyncInfo flags an account change.
  /// </summary>
  private readonly GoogleAccount account = new GoogleAccount { Id = Guid.NewGuid(), EmailAddress = "t@example.com" };

  public SyncEngineTests()
  {
    // xUnit creates a new instance for each test, so each test gets its own folder.
    AppSettings.DataFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
    service = new Service(new Factory(this), switches);
  }

  private Task Run() => ((ISyncService)service).Sync(account, null, CancellationToken.None);

  [Fact]
  public async Task APassLinksMatchingItemsByEmailAndAddsTheRestBothWaysOnce()
  {
    jalneLix.Put("Ann", "ann@x"); jalneLix.Put("Ben", "ben@x");
    // ANN@x differs from ann@x only in case, yet the expected names show one pair that ends as the
    // later write Ann G, while Ben and Cid are copied across.
    external.Put("Ann G", "ANN@x"); external.Put("Cid", "cid@x");
    await Run();
    Assert.Equal(new[] { "Ann G", "Ben", "Cid" }, jalneLix.Names());
    Assert.Equal(new[] { "Ann G", "Ben", "Cid" }, external.Names());
    // A second pass with nothing edited must write to neither side, so the summed write counters
    // stay the same.
    var writes = jalneLix.Writes + external.Writes;
    await Run();
    Assert.Equal(writes, jalneLix.Writes + external.Writes);

    jalneLix.Edit("Ben", "Ben 2");
    external.Remove("Cid");
    await Run();
    Assert.Equal(new[] { "Ann G", "Ben 2" }, jalneLix.Names());
    Assert.Equal(new[] { "Ann G", "Ben 2" }, external.Names());
  }

  [Fact]
  public async Task ASwitchedOffDirectionIsNotCarriedNotRetriedAndLeavesALinkForALaterMatch()
  {
    // Adds and deletes coming from the JalneLix side are turned off, so Ann is not carried out and
    // the removal of Cid below is not carried either.
    switches.AddFromJalneLix = switches.DeleteFromJalneLix = false;
    jalneLix.Put("Ann", "ann@x");
    external.Put("Cid", "cid@x");
    await Run();
    Assert.Equal(new[] { "Cid" }, external.Names());
    // Cid exists on the JalneLix side because adds from the external side stayed on in the first
    // pass.
    jalneLix.Remove("Cid");
    await Run();
    // Turning the switches back on does not replay the skipped add and delete, so Ann stays only
    // on the JalneLix side and Cid stays only on the external side.
    switches.AddFromJalneLix = switches.DeleteFromJalneLix = true;
    await Run();
    Assert.Equal(new[] { "Cid" }, external.Names());
    Assert.Equal(new[] { "Ann" }, jalneLix.Names());

    // A new item with Cid's email pairs with the external Cid through the link that was left, so
    // the external item is renamed and no second one is added.
    jalneLix.Put("Cid 2", "cid@x");
    await Run();
    Assert.Equal(new[] { "Cid 2" }, external.Names());
  }

  [Fact]
  public async Task WhenBothSidesChangedTheNewerWinsAndAnEditBeatsAnOlderDelete()
  {
    jalneLix.Put("Ann", "ann@x");
    await Run();
    jalneLix.Edit("Ann", "Ann J");
    // The external edit is written after the JalneLix edit, so it carries the newer stamp and wins
    // on both sides.
    external.Edit("Ann", "Ann E");
    await Run();
    Assert.Equal(new[] { "Ann E" }, jalneLix.Names());
    Assert.Equal(new[] { "Ann E" }, external.Names());

    jalneLix.Remove("Ann E");
    // The removal is written first, so the later edit beats it and brings the item back on the
    // JalneLix side.
    external.Edit("Ann E", "Ann E2");
    await Run();
    Assert.Equal(new[] { "Ann E2" }, jalneLix.Names());
    Assert.Equal(new[] { "Ann E2" }, external.Names());
  }

  [Fact]
  public async Task AFailedPassKeepsTheOldPositionSoTheNextPassCarriesItsChanges()
  {
    jalneLix.Put("Ann", "ann@x");
    await Run();
    var stored = service.Stored;
    // The JalneLix side never fails, but when the engine then writes an item named boom to the
    // external side, that write throws and the pass aborts.
    jalneLix.Edit("Ann", "boom");
    external.Put("Cid", "cid@x");
    await Assert.ThrowsAsync<InvalidOperationException>(Run);
    // An unchanged Stored shows that the sync info was not written for the failed pass.
    Assert.Equal(stored, service.Stored);

    external.Failing = false;
    await Run();
    Assert.Equal(new[] { "boom", "Cid" }, external.Names());
    Assert.Equal(new[] { "boom", "Cid" }, jalneLix.Names());
  }

  [Fact]
  public async Task AnAccountChangeLoadsTheOutsideInFullAndTakesWhatIsMissingAsRemoved()
  {
    jalneLix.Put("Ann", "ann@x"); jalneLix.Put("Ben", "ben@x");
    await Run();
    // Ben is dropped from the list directly, without a write, so no later stamp exists for a
    // changes-since query to report.
    external.Items.RemoveAll(e => e.Name == "Ben");
    account.Version++;
    await Run();
    Assert.Equal(new[] { "Ann" }, jalneLix.Names());
  }

  /// <summary>
  /// Carries the email so that GetDistinctions can offer it for pairing.
  /// </summary>
  public class Header : DefaultEntityHeaderBase<string>
  {
    public string Email { get; set; }
  }

  public class Item
  {
    public string Id { get; set; }
    public string Name { get; set; }
    public string Email { get; set; }
    /// <summary>
    /// Set by every Write, which makes it the time that changes-since queries compare.
    /// </summary>
    public DateTime Stamp { get; set; }
    /// <summary>
    /// Removed items stay in the list, so a later query still reports them as removals.
    /// </summary>
    public bool Removed { get; set; }
  }

  public class JItem : Item { }
  public class EItem : Item { }

  public class Position
  {
    /// <summary>
    /// Latest stamp seen; the default value means nothing has been loaded yet.
    /// </summary>
    public DateTime Since { get; set; }
  }

  public class Info : DefaultSyncInfo<Position, Position>
  {
    /// <summary>
    /// Saved with the info so that the next pass can tell whether the account changed.
    /// </summary>
    public int AccountVersion { get; set; }
  }

  [Item("EngineTestState")]
  public class State : DefaultSyncEntityState<string, Header, string, Header>
  {
  }

  /// <summary>
  /// One side: a changes-since query (all living items when there is no position yet), whole-item
  /// reads and writes, each write with a later time.
  /// </summary>
  public class Side<T> : ISyncJalneLixHeaderService<string, Header, Position>, ISyncExternalHeaderService<string, Header, Position>,
    ISyncJalneLixEntityService<string, Header, T>, ISyncExternalEntityService<string, Header, T> where T : Item, new()
  {
    /// <summary>
    /// Being static in a generic class, Side&lt;JItem&gt; and Side&lt;EItem&gt; each have their own
    /// counter, which goes up one tick per write.
    /// </summary>
    private static long clock = DateTime.UtcNow.Ticks;
    public readonly List<T> Items = new List<T>();
    public int Writes;
    /// <summary>
    /// Only the boom rule in Write reads this, and it starts on.
    /// </summary>
    public bool Failing = true;

    public void Put(string name, string email) => Write(new T { Id = Guid.NewGuid().ToString("N"), Name = name, Email = email });
    public void Edit(string name, string newName) => Write(Find(name), e => e.Name = newName);
    public void Remove(string name) => Write(Find(name), e => e.Removed = true);
    public string[] Names() => Items.Where(e => !e.Removed).Select(e => e.Name).OrderBy(e => e).ToArray();
    private T Find(string name) => Items.Single(e => e.Name == name && !e.Removed);

    /// <summary>
    /// Checks the failure before applying the change, so a failing write alters nothing. It then
    /// replaces any entry with the same id and returns a copy.
    /// </summary>
    private T Write(T item, Action<T> change = null)
    {
      // Name is read before change runs, so only a write of an item already named boom fails, and
      // only on the external side.
      if (Failing && item.Name == "boom" && typeof(T) == typeof(EItem)) throw new InvalidOperationException("boom");
      change?.Invoke(item);
      // The stamp lies 10,000 ticks past the counter: a counter value of 1000 becomes 1001, and
      // the stamp becomes 11001 ticks.
      item.Stamp = new DateTime(Interlocked.Increment(ref clock) + 10000, DateTimeKind.Utc);
      Items.RemoveAll(e => e.Id == item.Id);
      Items.Add(item);
      Writes++;
      return Copy(item);
    }

    /// <summary>
    /// A JSON round trip makes a separate object, so callers cannot alter a stored item.
    /// </summary>
    private static T Copy(T item) => item.ToJson().FromJson<T>();

    private Task<IDictionary<string, Header>> Load(Position original, Position updating)
    {
      // The first load returns only living items. Later loads return every item stamped after
      // Since, removed ones included, for example stamp 9 but not 7 when Since is 7.
      var items = Items.Where(e => original.Since == default ? !e.Removed : e.Stamp > original.Since).ToList();
      // Since advances to the newest stamp returned; if nothing is found, it is not touched.
      if (items.Count > 0) updating.Since = items.Max(e => e.Stamp);
      return Task.FromResult<IDictionary<string, Header>>(items.ToDictionary(e => e.Id, e => Header(e, e.Removed)));
    }

    private static Header Header(T e, bool removed) => new Header { Id = e.Id, Timestamp = e.Stamp, IsRemoved = removed, Email = e.Email };

    public Task<IDictionary<string, Header>> LoadAllJalneLixHeaders(AccountBase a, Position o, Position u) => Load(o, u);
    public Task<IDictionary<string, Header>> LoadAllExternalHeaders(AccountBase a, Position o, Position u) => Load(o, u);
    public IList<string> GetDistinctions(Header header) => new List<string> { header.Email };
    /// <summary>
    /// Gives null for removed or unknown ids.
    /// </summary>
    public Task<T> Get(AccountBase a, string id) => Task.FromResult(Items.Where(e => e.Id == id && !e.Removed).Select(Copy).SingleOrDefault());
    /// <summary>
    /// Assigns a new id whatever the entity brings.
    /// </summary>
    public Task<T> Save(AccountBase a, T entity) { entity.Id = Guid.NewGuid().ToString("N"); return Task.FromResult(Write(entity)); }
    public Task<T> Update(AccountBase a, T entity) => Task.FromResult(Write(entity));
    /// <summary>
    /// Goes through Remove, which needs exactly one living item with that name.
    /// </summary>
    public Task Delete(AccountBase a, string id) { Remove(Items.Single(e => e.Id == id).Name); return Task.CompletedTask; }
    public string GetId(T entity) => entity.Id;
    public Header GetEntityHeader(AccountBase a, T entity, bool isDeleteOperation) => Header(entity, isDeleteOperation);
  }

  /// <summary>
  /// Only adds and deletes coming from the JalneLix side can be turned off; every other direction
  /// stays on.
  /// </summary>
  public class Switches : DefaultSyncAccountInfoService
  {
    public bool AddFromJalneLix = true, DeleteFromJalneLix = true;
    public override bool IsEntitySyncEnabled(AccountBase account) => true;
    public override bool IsEntityAddFromExternalEnabled(AccountBase account) => true;
    public override bool IsEntityUpdateFromExternalEnabled(AccountBase account) => true;
    public override bool IsEntityDeleteFromExternalEnabled(AccountBase account) => true;
    public override bool IsEntityAddFromJalneLixEnabled(AccountBase account) => AddFromJalneLix;
    public override bool IsEntityUpdateFromJalneLixEnabled(AccountBase account) => true;
    public override bool IsEntityDeleteFromJalneLixEnabled(AccountBase account) => DeleteFromJalneLix;
  }

  public class Convert : DefaultSyncEngineConvertService<JItem, EItem>
  {
    /// <summary>
    /// Keeps the id of the target item, which is null for a new one, and copies only the name and
    /// email.
    /// </summary>
    public override Task<JItem> ConvertExternalToJalneLix(EItem e, JItem j = null) => Task.FromResult(new JItem { Id = j?.Id, Name = e.Name, Email = e.Email });
    public override Task<EItem> ConvertJalneLixToExternal(JItem j, EItem e = null) => Task.FromResult(new EItem { Id = e?.Id, Name = j.Name, Email = j.Email });
  }

  public class StateService : DefaultSyncEntityStateService<string, Header, string, Header, State>
  {
    public StateService() : base(new ObjectDao<State>()) { }
    /// <summary>
    /// Every state row matches, since the test has one account.
    /// </summary>
    protected override System.Linq.Expressions.Expression<Func<State, bool>> GetCommonWhereClause(AccountBase account) => e => true;
  }

  public class EngineState : DefaultSyncEngineEntityStateService<string, Header, string, Header, State, Position, Position, Info>
  {
    public EngineState() : base(new StateService()) { }
  }

  public class EngineHeader : DefaultSyncEngineHeaderService<string, Header, string, Header, State, Position, Position, Info>
  {
    public EngineHeader(Side<JItem> j, Side<EItem> e, EngineState s) : base(j, e, s) { }
    protected override string AccountType => "Test";
    /// <summary>
    /// The external side is loaded in full while no position is stored.
    /// </summary>
    protected override bool IsExternalLoadAll(Position position) => position.Since == default;
  }

  public class EngineEntity : DefaultSyncEngineEntityService<string, Header, JItem, string, Header, EItem, State, Info>
  {
    public EngineEntity(Switches a, Side<JItem> j, Side<EItem> e, EngineState s) : base(a, j, e, new Convert(), s) { }
    protected override string ExternalSourceName => "Test";
    protected override string GetDisplayName(JItem item) => item.Name;
    protected override string GetDisplayName(EItem item) => item.Name;
  }

  public class Engine : DefaultSyncEngineService<string, Header, string, Header, State, Position, Position, Info>
  {
    public Engine(EngineState s, EngineHeader h, EngineEntity e) : base(s, h, e) { }
    protected override string EntityType => "Item";
    protected override string EntityTypePlural => "Items";
  }

  public class Factory : DefaultSyncEngineServiceFactory<Info>
  {
    private readonly SyncEngineTests test;
    public Factory(SyncEngineTests test) => this.test = test;

    public override Task<ISyncEngineService<Info>> Create()
    {
      // A new state service for each engine, passed to both the header service and the entity
      // service.
      var state = new EngineState();
      return Task.FromResult<ISyncEngineService<Info>>(new Engine(state, new EngineHeader(test.jalneLix, test.external, state),
        new EngineEntity(test.switches, test.jalneLix, test.external, state)));
    }
  }

  /// <summary>
  /// Keeps the sync info as JSON, as the Google sync services do; a new account version marks a change.
  /// </summary>
  public class Service : DefaultSyncService<Position, Position, Info>
  {
    /// <summary>
    /// Stays null until the first pass writes it; a failed pass leaves it unchanged.
    /// </summary>
    public string Stored;
    public Service(Factory factory, Switches switches) : base(factory, switches) { }

    protected override Task<Info> GetBaseSyncInfo(AccountBase account)
    {
      // With nothing stored, a new info starts at the account's version.
      var info = Stored?.FromJson<Info>() ?? new Info { AccountVersion = account.Version, IsAccountChanged = true };
      // Flags a change on the first pass or when the version differs; for example, stored 0
      // against account 1 gives true.
      info.IsAccountChanged = Stored == null || info.AccountVersion != account.Version;
      // Records the current version, so once the pass writes it back, the next pass sees no
      // change.
      info.AccountVersion = account.Version;
      return Task.FromResult(info);
    }

    protected override Task UpdateSyncInfo(AccountBase account, Info syncInfo)
    {
      Stored = syncInfo.ToJson();
      return Task.CompletedTask;
    }

    protected override string GetEntityTypeName() => "Item";
  }
}
