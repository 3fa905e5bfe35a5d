#nullable disable
namespace PELDEBEX.ServerCluster.License;

/// <summary>
/// The client features a user's licence grants.
/// </summary>
public class ClientLicense
{
  public IList<ClientFeatureType> ClientFeatureTypes { get; set; } = new List<ClientFeatureType>();
}
