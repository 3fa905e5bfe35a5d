/*
 * Runs one pass of the composition's Monitor over two auto-sync accounts whose owners the licence
 * refuses. The accounts go into accounts.json in a new data folder, and LogLines is set as the
 * logger factory's provider before the composition is built. The test expects one refusal line per
 * owner, in the accounts' order, and no send service for either account.
 */
using System.Collections.Concurrent;
using Microsoft.Extensions.Logging;
using PELDEBEX.ServerCluster.Server.Config;
using PELDEBEX.Utils.Common;
using PELDEBEX.Utils.Json;

namespace PELDEBEX.ServerCluster.Sync.Google.Tests;

public class MonitorTests
{
  [Fact]
  public async Task AMonitorPassLoadsBothAccountsAndTheLicenceRefusesBothOwners()
  {
    // Two accounts with different owners, each with AutoSync on.
    var accounts = new[] { "ann@example.com", "bob@example.com" }.Select(email => new GoogleAccount
    {
      Id = Guid.NewGuid(), OwnerId = Guid.NewGuid(), EmailAddress = email, AutoSync = true,
      Token = new GoogleAccountToken { Id = Guid.NewGuid(), RefreshToken = email + "-refresh" }
    }).ToList();
    AppSettings.DataFolder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
    File.WriteAllText(Path.Combine(AppSettings.DataFolder, "accounts.json"), accounts.ToJson());
    var logged = new LogLines();
    // Set before the composition is built, so every log line of the pass lands in LogLines.
    AppLogger.LoggerFactory = LoggerFactory.Create(builder => builder.AddProvider(logged));

    var composition = new BackEndComposition();
    composition.Monitor.Run();

    // Exact sequence equality: one line per owner, in the order the accounts were written.
    Assert.Equal(accounts.Select(a => $"Licence refused for owner {a.OwnerId}"), logged.Lines.Where(l => l.StartsWith("Licence")));
    // No per-account service started: none takes a mail of either account.
    foreach (var account in accounts)
      Assert.False(await composition.MailEvents.Send(account.Id, "mail.eml"));
  }

  /// <summary>
  /// Serves as both the provider and the logger and returns itself for every category, so all
  /// categories land in one queue.
  /// </summary>
  private class LogLines : ILoggerProvider, ILogger
  {
    public ConcurrentQueue<string> Lines { get; } = new ConcurrentQueue<string>();
    public ILogger CreateLogger(string categoryName) => this;
    /// <summary>
    /// Only the formatted message is kept; the level, the event id and the exception object are not
    /// stored.
    /// </summary>
    public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter) => Lines.Enqueue(formatter(state, exception));
    public bool IsEnabled(LogLevel logLevel) => true;
    public IDisposable BeginScope<TState>(TState state) => null;
    public void Dispose() { }
  }
}
