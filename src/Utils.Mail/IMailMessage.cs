namespace PELDEBEX.Utils.Mail;

public interface IMailMessage : IDisposable
{
  /// <summary>
  /// Adds a header; with replace, an existing header of that name is replaced instead.
  /// </summary>
  void AddHeader(string name, string value, bool replace);

  void RemoveHeader(EmailHeaderType headerType);

  void Save(string filePath);
}
