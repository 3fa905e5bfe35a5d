namespace PELDEBEX.ServerCluster.Sync.Integration;

/// <summary>
/// The product's mail side as the sync sees it.
/// </summary>
public interface IEmailSyncService
{
  /// <summary>
  /// The pick-up folder: the product's mail importer takes the .eml files put here.
  /// </summary>
  string MailFolder { get; }
}
