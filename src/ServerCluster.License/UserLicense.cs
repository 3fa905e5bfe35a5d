#nullable disable
namespace PELDEBEX.ServerCluster.License;

/// <summary>
/// A user's licence.
/// </summary>
public class UserLicense
{
  public ClientLicense ClientLicense { get; set; }
}
