namespace PELDEBEX.ServerCluster.Sync.Integration;

/// <summary>
/// The sync accounts configured in the product.
/// </summary>
public interface ISyncAccountService
{
  Task<IList<GoogleAccount>> LoadAllGoogleAccount();
}
