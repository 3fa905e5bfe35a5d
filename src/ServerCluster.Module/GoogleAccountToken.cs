#nullable disable
namespace PELDEBEX.ServerCluster.Module;

/// <summary>
/// The OAuth token stored for a Google account; its id is the one the token provider looks up.
/// </summary>
[Serializable]
public class GoogleAccountToken
{
  public Guid Id { get; set; }
  public string RefreshToken { get; set; }
}
