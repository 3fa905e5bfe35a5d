using PELDEBEX.ServerCluster.Sync.Integration;

namespace PELDEBEX.ServerCluster.Sync.Import;

/// <summary>
/// One part of an account's sync service, run in Index order every Interval while AutoSync holds.
/// </summary>
public interface IDefaultAccountComponentService
{
  string Name { get; }
  int Index { get; }
  bool AutoSync { get; }
  TimeSpan Interval { get; }
  Task Initialize();
  Task Run(IExtendProgress<AsyncRequestProgress> progress, CancellationToken token);
  Task Dispose();
}
