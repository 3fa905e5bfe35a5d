namespace PELDEBEX.ServerCluster.Sync.Integration;

/// <summary>
/// Progress of a sync, handed from a component through the sync service to the engine.
/// </summary>
public interface IExtendProgress<in T> : IProgress<T>
{
}
