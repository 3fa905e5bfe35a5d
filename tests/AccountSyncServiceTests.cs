/*
 * Tests the scheduling rules of GoogleAccountSyncService with probe components that only append
 * entries such as init:, run:, sync:, end: and dispose: plus their name to one shared queue. The
 * tests then assert the order and counts of those entries. Probe implements the component
 * interface directly and can throw or opt out of auto sync. SyncProbe derives from
 * DefaultAccountAsyncComponentService, logs from Sync, and can be held open on a
 * TaskCompletionSource to act as a long sync. Sync requests arrive through the shared
 * GoogleAccountEventService triggers, and WaitUntil polls the log because runs happen on
 * background tasks.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using PELDEBEX.ServerCluster.Sync.Import;
using PELDEBEX.ServerCluster.Sync.Integration;

namespace PELDEBEX.ServerCluster.Sync.Google.Tests;

/// <summary>
/// The per-account scheduler's rules (DefaultAccountSyncService through GoogleAccountSyncService),
/// with small test components that write what happens to one log.
/// </summary>
public class AccountSyncServiceTests
{
  private static readonly TimeSpan Hour = TimeSpan.FromHours(1);
  private readonly ConcurrentQueue<string> log = new ConcurrentQueue<string>();
  private readonly GoogleAccountEventService events = new GoogleAccountEventService();

  [Fact]
  public async Task StartInitializesAndRunsInIndexOrderAndStopDisposesInReverse()
  {
    // Init follows the component indexes (a 1, b 1, s 3, c 5), and ties keep the order in which
    // the components were passed. Dispose runs in reverse. The SyncProbe writes sync: rather than
    // run:, so the filter leaves only the plain probes' runs.
    var service = Create(new Probe(log, "c", 5, Hour), new Probe(log, "a", 1, Hour), new Probe(log, "b", 1, Hour), new SyncProbe(log, "s", 3, Hour));
    await service.Start();
    await WaitUntil(() => Count("run:c") == 1);
    await service.Stop();
    Assert.Equal(new[] { "init:a", "init:b", "init:s", "init:c", "run:a", "run:b", "run:c", "dispose:c", "dispose:s", "dispose:b", "dispose:a" },
      log.Where(l => !l.StartsWith("sync")));
  }

  [Fact]
  public async Task ComponentsRunOnTheirIntervalWhileAutoSyncHoldsAndAFailureStopsNoOther()
  {
    var service = Create(new Probe(log, "fails", 0, TimeSpan.FromMilliseconds(50)) { Fails = true }, new Probe(log, "fast", 1, TimeSpan.FromMilliseconds(100)),
      new Probe(log, "slow", 2, Hour), new Probe(log, "off", 3, TimeSpan.FromMilliseconds(50)) { AutoSync = false });
    var clock = Stopwatch.StartNew();
    await service.Start();
    await WaitUntil(() => Count("run:fast") >= 3 && Count("run:fails") >= 3);
    await service.Stop();
    // The upper bound allows at most one run per 100 ms elapsed, plus the start run; for example,
    // 350 ms allows 4. The one-hour probe runs only at start, and the probe with AutoSync off
    // never runs, not even at start.
    Assert.InRange(Count("run:fast"), 3, clock.ElapsedMilliseconds / 100 + 1);
    Assert.Equal(1, Count("run:slow"));
    Assert.Equal(0, Count("run:off"));
  }

  [Fact]
  public async Task PreSyncComponentsRunFirstByNameUnlessRunWithinTheirInterval()
  {
    // Both other probes have AutoSync off, so they run only as pre-sync components. The one
    // flagged true runs before the first mail sync and is skipped on the second because it ran
    // within its hour. The one flagged false is never run.
    var service = Create(new Probe(log, "channel", 0, Hour) { AutoSync = false }, new Probe(log, "other", 1, Hour) { AutoSync = false },
      new SyncProbe(log, "mail", 103, Hour, ("channel", true, Hour), ("other", false, TimeSpan.Zero)));
    await service.Start();
    await WaitUntil(() => Count("sync:mail") == 1);
    events.TriggerEmailSyncEvent();
    await WaitUntil(() => Count("sync:mail") == 2);
    await service.Stop();
    Assert.Equal(new[] { "run:channel", "sync:mail", "sync:mail" }, log.Where(l => !l.StartsWith("init") && !l.StartsWith("dispose")));
  }

  [Fact]
  public async Task StartSyncMakesOnlyTheSyncComponentsDueAndARequestDuringASyncRunsItAgain()
  {
    var sync = new SyncProbe(log, "calendar", 101, Hour);
    var service = Create(new Probe(log, "channel", 0, Hour), sync);
    await service.Start();
    await WaitUntil(() => Count("sync:calendar") == 1);
    events.TriggerCalendarSyncEvent();
    await WaitUntil(() => Count("sync:calendar") == 2);
    // Holding the sync from its third run on leaves a request made during it pending. That request
    // yields exactly one more sync after release, not a parallel one and not none.
    sync.Hold = new TaskCompletionSource<bool>();
    events.TriggerCalendarSyncEvent();
    await WaitUntil(() => Count("sync:calendar") == 3);
    events.TriggerCalendarSyncEvent();
    await Task.Delay(200);
    sync.Hold.SetResult(true);
    await WaitUntil(() => Count("sync:calendar") == 4);
    await service.Stop();
    // Sync requests run only sync components, so the plain probe runs once, at start.
    Assert.Equal(1, Count("run:channel"));
  }

  [Fact]
  public async Task StopCancelsAndAwaitsTheRunningSyncThenDisposes()
  {
    var sync = new SyncProbe(log, "contacts", 102, Hour) { Hold = new TaskCompletionSource<bool>() };
    var service = Create(sync);
    await service.Start();
    await WaitUntil(() => Count("sync:contacts") == 1);
    await service.Stop();
    // The held sync sees cancellation, logs end: and only then is disposed. A second Stop must not
    // throw, and a request made after Stop starts no sync.
    Assert.Equal(new[] { "end:contacts", "dispose:contacts" }, log.Skip(log.Count - 2));
    await service.Stop();
    events.TriggerCalendarSyncEvent();
    await Task.Delay(100);
    Assert.Equal(1, Count("sync:contacts"));
  }

  private GoogleAccountSyncService Create(params IDefaultAccountComponentService[] components)
  {
    // Each test gets a new account id with its own progress and account event services. Only the
    // events instance is shared with the probes' triggers.
    var account = new GoogleAccount { Id = Guid.NewGuid() };
    return new GoogleAccountSyncService(account, components, new SyncAccountProgressService(account.Id), new SyncAccountEventService(), events);
  }

  private int Count(string entry) => log.Count(l => l == entry);

  private static async Task WaitUntil(Func<bool> condition)
  {
    for (var waited = Stopwatch.StartNew(); !condition(); await Task.Delay(10))
      Assert.True(waited.Elapsed < TimeSpan.FromSeconds(20), "timed out");
  }

  private class Probe(ConcurrentQueue<string> log, string name, int index, TimeSpan interval) : IDefaultAccountComponentService
  {
    public string Name => name;
    public int Index => index;
    public bool AutoSync { get; set; } = true;
    public TimeSpan Interval => interval;
    public bool Fails { get; set; }
    public Task Initialize() => Log("init:");
    public Task Run(IExtendProgress<AsyncRequestProgress> progress, CancellationToken token)
    {
      Log("run:");
      // The exception is thrown synchronously instead of being returned as a faulted task, so the
      // scheduler has to survive a synchronous throw.
      return Fails ? throw new InvalidOperationException("fails") : Task.CompletedTask;
    }

    public Task Dispose() => Log("dispose:");

    private Task Log(string entry)
    {
      log.Enqueue(entry + name);
      return Task.CompletedTask;
    }
  }

  private class SyncProbe : DefaultAccountAsyncComponentService
  {
    private readonly ConcurrentQueue<string> log;

    public SyncProbe(ConcurrentQueue<string> log, string name, int index, TimeSpan interval, params (string, bool, TimeSpan)[] preSync)
    {
      this.log = log;
      Name = name;
      Index = index;
      Interval = interval;
      // Maps each pre-sync component's name to its flag and interval.
      PreSyncComponents = preSync.ToDictionary(p => p.Item1, p => (p.Item2, p.Item3));
    }

    public override string Name { get; }
    public override int Index { get; }
    public override TimeSpan Interval { get; }
    public TaskCompletionSource<bool> Hold { get; set; }

    public override Task Initialize()
    {
      log.Enqueue("init:" + Name);
      return Task.CompletedTask;
    }

    public override async Task Dispose()
    {
      await base.Dispose();
      log.Enqueue("dispose:" + Name);
    }

    protected override async Task Sync(IExtendProgress<AsyncRequestProgress> progress, CancellationToken token)
    {
      log.Enqueue("sync:" + Name);
      if (Hold == null) return;
      try
      {
        // On cancellation the delay task is cancelled, but WhenAny does not throw, so end: is
        // logged and the next ThrowIfCancellationRequested ends the sync as cancelled.
        await Task.WhenAny(Hold.Task, Task.Delay(Timeout.Infinite, token));
        await Task.Delay(50);
      }
      finally
      {
        log.Enqueue("end:" + Name);
      }
      token.ThrowIfCancellationRequested();
    }
  }
}
