using System.Reflection;
using Microsoft.Extensions.Logging;
using PELDEBEX.ServerCluster.Sync.Integration;
using PELDEBEX.Utils.Common;

#nullable disable
namespace PELDEBEX.ServerCluster.Sync.Import;

/// <summary>
/// Runs an account's components on one background loop, in Index order: each when its Interval has
/// passed since its last run (while AutoSync holds), and every sync component after StartSync. A
/// failing component is logged and the others go on.
/// </summary>
public class DefaultAccountSyncService : IDefaultAccountSyncService
{
  private static readonly ILogger Logger = AppLogger.CreateLogger(MethodBase.GetCurrentMethod()?.DeclaringType);
  private static readonly TimeSpan MaxTick = TimeSpan.FromSeconds(1);
  private readonly IReadOnlyList<IDefaultAccountComponentService> components;
  private readonly ISyncAccountProgressService progress;
  private readonly Dictionary<IDefaultAccountComponentService, DateTime> lastRuns = new Dictionary<IDefaultAccountComponentService, DateTime>();
  private readonly SemaphoreSlim wake = new SemaphoreSlim(0);
  private CancellationTokenSource cancellation;
  private Task loop;
  private int syncRequested;

  protected DefaultAccountSyncService(AccountBase account, IReadOnlyList<IDefaultAccountComponentService> componentServices,
    ISyncAccountProgressService syncAccountProgressService, ISyncAccountEventService syncAccountEventService)
  {
    Account = account;
    components = componentServices.OrderBy(c => c.Index).ToList();
    progress = syncAccountProgressService;
  }

  protected AccountBase Account { get; }

  /// <summary>
  /// Initializes the components in Index order and starts the loop; it does not wait for any run.
  /// </summary>
  public async Task Start()
  {
    foreach (var component in components)
    {
      try
      {
        await component.Initialize();
      }
      catch (Exception ex)
      {
        Logger.LogError(ex, "{name} initialize error", component.Name);
      }
    }
    cancellation = new CancellationTokenSource();
    var token = cancellation.Token;
    loop = Task.Run(() => Loop(token));
  }

  /// <summary>
  /// Cancels the loop and the running syncs, waits for them, then disposes the components in
  /// reverse Index order.
  /// </summary>
  public async Task Stop()
  {
    var stopping = Interlocked.Exchange(ref cancellation, null);
    if (stopping == null)
      return;
    stopping.Cancel();
    await loop;
    foreach (var component in components.Reverse())
    {
      try
      {
        await component.Dispose();
      }
      catch (Exception ex)
      {
        Logger.LogError(ex, "{name} dispose error", component.Name);
      }
    }
    stopping.Dispose();
  }

  /// <summary>
  /// Makes every sync component due on the next tick, whatever its Interval; callable from any thread.
  /// </summary>
  protected void StartSync(string reason)
  {
    Logger.LogInformation("Sync of account {id} requested: {reason}", Account.Id, reason);
    Interlocked.Exchange(ref syncRequested, 1);
    wake.Release();
  }

  private async Task Loop(CancellationToken token)
  {
    while (!token.IsCancellationRequested)
    {
      var requested = Interlocked.Exchange(ref syncRequested, 0) == 1;
      foreach (var component in components.TakeWhile(_ => !token.IsCancellationRequested))
      {
        if (requested && component is DefaultAccountAsyncComponentService || IsDue(component, component.AutoSync, component.Interval))
          await RunWithPreSync(component, token);
      }
      try
      {
        await wake.WaitAsync(NextWait(), token);
      }
      catch (OperationCanceledException)
      {
      }
    }
  }

  private async Task RunWithPreSync(IDefaultAccountComponentService component, CancellationToken token)
  {
    if (component is DefaultAccountAsyncComponentService asyncComponent)
    {
      foreach (var pre in asyncComponent.PreSyncComponents)
      {
        var preComponent = components.FirstOrDefault(c => c.Name == pre.Key);
        if (preComponent != null && IsDue(preComponent, pre.Value.AutoSync, pre.Value.Interval))
          await RunOne(preComponent, token);
      }
    }
    await RunOne(component, token);
  }

  private async Task RunOne(IDefaultAccountComponentService component, CancellationToken token)
  {
    lastRuns[component] = DateTime.UtcNow;
    try
    {
      await component.Run(progress, token);
    }
    catch (OperationCanceledException) when (token.IsCancellationRequested)
    {
    }
    catch (Exception ex)
    {
      Logger.LogError(ex, "{name} run error", component.Name);
    }
  }

  private bool IsDue(IDefaultAccountComponentService component, bool autoSync, TimeSpan interval)
  {
    return autoSync && DateTime.UtcNow - LastRun(component) >= interval;
  }

  private DateTime LastRun(IDefaultAccountComponentService component)
  {
    return lastRuns.TryGetValue(component, out var lastRun) ? lastRun : DateTime.MinValue;
  }

  /// <summary>
  /// Until the next component is due, at most a second.
  /// </summary>
  private TimeSpan NextWait()
  {
    var wait = MaxTick;
    foreach (var component in components.Where(c => c.AutoSync))
    {
      var left = LastRun(component) + component.Interval - DateTime.UtcNow;
      if (left < wait)
        wait = left;
    }
    return wait < TimeSpan.Zero ? TimeSpan.Zero : wait;
  }
}
