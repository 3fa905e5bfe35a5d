namespace PELDEBEX.ServerCluster.Sync.Import;

/// <summary>
/// Names of the outside systems the product syncs with.
/// </summary>
public static class ExternalSources
{
  public const string Google = "Google";
}
