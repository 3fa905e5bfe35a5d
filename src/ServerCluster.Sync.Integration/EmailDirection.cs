namespace PELDEBEX.ServerCluster.Sync.Integration;

/// <summary>
/// Whether a mail came in to the account or was sent from it.
/// </summary>
public enum EmailDirection
{
  Incoming,
  Outgoing
}
