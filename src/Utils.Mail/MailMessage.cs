#nullable disable
using MimeKit;

namespace PELDEBEX.Utils.Mail;

/// <summary>
/// An .eml file read into memory; Save writes it back, with any header changes.
/// </summary>
public class MailMessage : IMailMessage
{
  private readonly string emlFilePath;
  private readonly MimeMessage message;

  public MailMessage(string emlFilePath)
  {
    this.emlFilePath = emlFilePath;
    message = MimeMessage.Load(emlFilePath);
  }

  public string Subject => message.Subject;

  public DateTime Date => message.Date.UtcDateTime;

  /// <summary>
  /// The bare address of the first sender, or null when there is none.
  /// </summary>
  public string FromAddress => message.From.Mailboxes.FirstOrDefault()?.Address;

  public byte[] GetMessageRawData()
  {
    using var stream = new MemoryStream();
    message.WriteTo(stream);
    return stream.ToArray();
  }

  public void AddHeader(string name, string value, bool replace)
  {
    if (replace) message.Headers.Replace(name, value);
    else message.Headers.Add(name, value);
  }

  public void RemoveHeader(EmailHeaderType headerType)
  {
    message.Headers.RemoveAll(InternalEmailHeaderType.GetHeaderName(headerType));
  }

  public void Save() => Save(emlFilePath);

  public void Save(string filePath) => message.WriteTo(filePath);

  public void Dispose() => message.Dispose();
}
