using Microsoft.Extensions.Logging;
using Mono.Unix;
using Mono.Unix.Native;
using PELDEBEX.Utils.Common;

#nullable disable
namespace PELDEBEX.ServerCluster.Sync.Google;

/// <summary>
/// Starts the back end under Mono: builds the composition, starts the account monitor and runs until
/// Ctrl+C (SIGINT) or SIGTERM, then stops the monitor.
/// </summary>
public static class Program
{
  public static int Main(string[] args)
  {
    using (var loggerFactory = LoggerFactory.Create(builder => builder.AddSimpleConsole(o => o.SingleLine = true)))
    {
      AppLogger.LoggerFactory = loggerFactory;
      var logger = loggerFactory.CreateLogger(typeof(Program).FullName);
      var composition = new BackEndComposition();
      composition.Monitor.Start();
      logger.LogInformation("Back end started; Ctrl+C or SIGTERM stops it");
      var signals = new[] { new UnixSignal(Signum.SIGINT), new UnixSignal(Signum.SIGTERM) };
      var signal = signals[UnixSignal.WaitAny(signals)];
      logger.LogInformation("{signal}: stopping", signal.Signum);
      composition.Monitor.Stop();
      logger.LogInformation("Stopped");
    }
    return 0;
  }
}
