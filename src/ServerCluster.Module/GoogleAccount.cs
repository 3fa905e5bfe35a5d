#nullable disable
namespace PELDEBEX.ServerCluster.Module;

/// <summary>
/// A configured Google account: its address, its stored OAuth token and what it syncs.
/// </summary>
[Serializable]
public class GoogleAccount : AccountBase
{
  public string EmailAddress { get; set; }
  public string FullName { get; set; }
  public bool AutoSync { get; set; }
  public int CheckIntervalBySeconds { get; set; } = 300;
  public GoogleAccountToken Token { get; set; } = new GoogleAccountToken();
  public GoogleAccountConfig Config { get; set; } = new GoogleAccountConfig();
}
