/*
 * Periodically reloads every Google account and passes the list to the sync service factory, which
 * starts, rebuilds or stops per-account services to match. Start runs Loop on a background thread
 * that repeats a pass every hour, or retries after ten seconds when a pass throws. Stop aborts
 * that thread and waits for it to end. Run performs a single pass on the caller's thread and logs
 * failures instead of throwing them.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using PELDEBEX.ServerCluster.Module;
using PELDEBEX.Utils.Common;

using System.Linq;

#nullable disable
namespace PELDEBEX.ServerCluster.Sync.Google;


public class GoogleAccountMonitor : IGoogleAccountMonitor, IMonitor, IBufferedEventTarget
{
  private static readonly ILogger Logger = AppLogger.CreateLogger(MethodBase.GetCurrentMethod()?.DeclaringType);
  private readonly TimeSpan loopsleep = TimeSpan.FromHours(1.0);
  private readonly TimeSpan errorsleep = TimeSpan.FromSeconds(10.0);
  private readonly IGoogleAccountSyncServiceFactory googleAccountSyncServiceFactory;
  private readonly Integration.ISyncAccountService syncAccountService;
  private Thread monitoringThread;

  public GoogleAccountMonitor
  (
    Integration.ISyncAccountService syncAccountService, 
    IGoogleAccountSyncServiceFactory googleAccountSyncServiceFactory
  )
  {
    this.syncAccountService = syncAccountService;
    this.googleAccountSyncServiceFactory = googleAccountSyncServiceFactory;
  }

  public void Start()
  {
    // IsBackground keeps this thread from holding the process open at shutdown.
    this.monitoringThread = new Thread(new ThreadStart(this.Loop))
    {
      Name = nameof (GoogleAccountMonitor),
      IsBackground = true
    };
    this.monitoringThread.Start();
  }

  public void Stop()
  {
    // Calling Stop before Start, or after the loop has exited, does nothing.
    if (this.monitoringThread == null || !this.monitoringThread.IsAlive)
      return;
    this.monitoringThread.Abort();
    this.monitoringThread.Join();
  }

  public void Run()
  {
    try
    {
      this.DoRun();
    }
    catch (ThreadAbortException ex)
    {
      GoogleAccountMonitor.Logger.LogDebug(ex, "ThreadAbortException");
    }
    catch (Exception ex)
    {
      GoogleAccountMonitor.Logger.LogError(ex, "Error google account monitor execution");
    }
  }

  private void Loop()
  {
    while (true)
    {
      try
      {
        this.DoRun();
        Thread.Sleep(this.loopsleep);
      }
      catch (ThreadAbortException ex)
      {
        // ResetAbort stops the abort from being rethrown when the catch block ends, and break lets
        // the thread leave Loop normally.
        Thread.ResetAbort();
        GoogleAccountMonitor.Logger.LogDebug(ex, "ThreadAbortException");
        break;
      }
      catch (Exception ex)
      {
        GoogleAccountMonitor.Logger.LogError(ex, "Error google account monitor execution");
        Thread.Sleep(this.errorsleep);
      }
    }
  }

  private void DoRun()
  {
    // Result here and Wait below block this thread until loading and reconciling finish. Their
    // failures arrive wrapped in AggregateException, which the general catch handlers log.
    IList<GoogleAccount> accounts = this.syncAccountService.LoadAllGoogleAccount().Result;
    this.RefreshGoogleAccount(accounts);
  }

  private void RefreshGoogleAccount(IList<GoogleAccount> accounts)
  {
    this.googleAccountSyncServiceFactory.RefreshGoogleAccount(accounts).Wait();
  }
}
