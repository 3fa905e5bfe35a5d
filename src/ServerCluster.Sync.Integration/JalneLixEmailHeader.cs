#nullable disable
namespace PELDEBEX.ServerCluster.Sync.Integration;

/// <summary>
/// A mail of the product as the sync engine sees it.
/// </summary>
[Serializable]
public class JalneLixEmailHeader : DefaultEntityHeaderBase<Guid>
{
}
