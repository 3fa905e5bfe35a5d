namespace PELDEBEX.ServerCluster.Module;

/// <summary>
/// A target whose buffered work can be run at once.
/// </summary>
public interface IBufferedEventTarget
{
  void Run();
}
