namespace PELDEBEX.ServerCluster.Sync.Import;

/// <summary>
/// Log texts shared by the sync services.
/// </summary>
public static class FCommonLoggerMessages
{
  public const string RetryQueryByDate = "The stored sync position was refused; loading again by date.";
}
