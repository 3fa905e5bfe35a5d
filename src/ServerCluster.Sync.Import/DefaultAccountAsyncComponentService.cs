/*
 * Runs a component's sync in the background so that Run returns at once, and folds Run calls that
 * arrive during a sync into one more pass. Run, the background loop and Dispose share the busy and
 * rerun flags and the running task, and all of them are read and written under one lock. Each pass
 * calls the subclass's Sync and then OnSynced with the failure, if there was one. The loop repeats
 * only while a rerun is pending and the token is not cancelled.
 */
using System.Reflection;
using Microsoft.Extensions.Logging;
using PELDEBEX.ServerCluster.Sync.Integration;
using PELDEBEX.Utils.Common;

#nullable disable
namespace PELDEBEX.ServerCluster.Sync.Import;

/// <summary>
/// A sync component whose Run starts the sync in the background and returns. A Run while a sync is
/// running asks for one more sync after it; Dispose waits for the running sync.
/// </summary>
public abstract class DefaultAccountAsyncComponentService : IDefaultAccountComponentService
{
  private static readonly ILogger Logger = AppLogger.CreateLogger(MethodBase.GetCurrentMethod()?.DeclaringType);
  private readonly object gate = new object();
  private Task running = Task.CompletedTask;
  private bool busy;
  private bool rerun;

  protected DefaultAccountAsyncComponentService()
  {
  }

  protected DefaultAccountAsyncComponentService(AccountBase account)
  {
    Account = account;
  }

  protected AccountBase Account { get; }

  public virtual string Name => GetType().Name;

  public abstract int Index { get; }

  public virtual bool AutoSync => true;

  /// <summary>
  /// Needs Account to be a GoogleAccount; the cast throws for any other account type.
  /// </summary>
  public virtual TimeSpan Interval => TimeSpan.FromSeconds(((GoogleAccount)Account).CheckIntervalBySeconds);

  /// <summary>
  /// Components (by Name) that run before this one's sync when they have not run within the interval.
  /// </summary>
  public IDictionary<string, (bool AutoSync, TimeSpan Interval)> PreSyncComponents { get; protected set; } = new Dictionary<string, (bool, TimeSpan)>();

  public virtual Task Initialize()
  {
    return Task.CompletedTask;
  }

  public Task Run(IExtendProgress<AsyncRequestProgress> progress, CancellationToken token)
  {
    lock (gate)
    {
      if (busy)
        rerun = true;
      else
      {
        busy = true;
        // The loop captures this call's progress and token for all of its passes, so a Run that is
        // folded in as a rerun syncs with the first caller's progress and token.
        running = Task.Run(() => RunSyncs(progress, token));
      }
    }
    return Task.CompletedTask;
  }

  public virtual Task Dispose()
  {
    lock (gate) return running;
  }

  protected abstract Task Sync(IExtendProgress<AsyncRequestProgress> progress, CancellationToken token);

  protected virtual Task OnSynced(AsyncComponentFinishEventArgs e)
  {
    return Task.CompletedTask;
  }

  private async Task RunSyncs(IExtendProgress<AsyncRequestProgress> progress, CancellationToken token)
  {
    while (true)
    {
      var args = new AsyncComponentFinishEventArgs();
      try
      {
        await Sync(progress, token);
      }
      catch (OperationCanceledException) when (token.IsCancellationRequested)
      {
        Logger.LogInformation("{name} sync cancelled", Name);
      }
      catch (Exception ex)
      {
        args.Exception = ex;
        Logger.LogError(ex, "{name} sync error", Name);
      }
      try
      {
        await OnSynced(args);
      }
      catch (Exception ex)
      {
        Logger.LogError(ex, "{name} OnSynced error", Name);
      }
      lock (gate)
      {
        // Several Runs during one pass set rerun only once, so together they cost a single extra
        // pass; cancellation ends the loop even when a rerun is pending.
        if (!rerun || token.IsCancellationRequested)
        {
          busy = rerun = false;
          return;
        }
        rerun = false;
      }
    }
  }
}
