namespace PELDEBEX.ServerCluster.Sync.Integration;

/// <summary>
/// Where one account's components report the progress of their runs.
/// </summary>
public interface ISyncAccountProgressService : IExtendProgress<AsyncRequestProgress>
{
}
