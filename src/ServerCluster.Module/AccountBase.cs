#nullable disable
namespace PELDEBEX.ServerCluster.Module;

/// <summary>
/// A sync account of the product: its id, the user who owns it and the version that each change of
/// the account raises.
/// </summary>
[Serializable]
public abstract class AccountBase
{
  public Guid Id { get; set; }
  public Guid OwnerId { get; set; }
  public int Version { get; set; }
}
