#nullable disable
namespace PELDEBEX.ServerCluster.Sync.Integration;

/// <summary>
/// A mail of an account is to be sent; the handler that sends it sets HandlingTask.
/// </summary>
public class EmailSendEventArgs : EventArgs
{
  public EmailSendEventArgs(Guid accountId, string emlFilePath)
  {
    AccountId = accountId;
    EmlFilePath = emlFilePath;
  }

  public Guid AccountId { get; }
  public string EmlFilePath { get; }
  public Task HandlingTask { get; set; }
}
