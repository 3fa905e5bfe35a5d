namespace PELDEBEX.ServerCluster.Sync.Integration;

/// <summary>
/// Tells the sync services when the product sends a mail through a sync account.
/// </summary>
public interface IEmailSyncEventService
{
  event Action<EmailSendEventArgs> EmailSendEventArgsEvent;
}
