#nullable disable
namespace PELDEBEX.ServerCluster.Sync.Integration;

/// <summary>
/// The send events as a plain in-process event: Send raises it and awaits the handler's task, if a
/// handler took the mail.
/// </summary>
public class EmailSyncEventService : IEmailSyncEventService
{
  public event Action<EmailSendEventArgs> EmailSendEventArgsEvent;

  public async Task<bool> Send(Guid accountId, string emlFilePath)
  {
    var args = new EmailSendEventArgs(accountId, emlFilePath);
    EmailSendEventArgsEvent?.Invoke(args);
    if (args.HandlingTask == null) return false;
    await args.HandlingTask;
    return true;
  }
}
