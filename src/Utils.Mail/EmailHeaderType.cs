namespace PELDEBEX.Utils.Mail;

/// <summary>
/// The product's own headers in an .eml file handed to its mail importer.
/// </summary>
public enum EmailHeaderType
{
  UserId,
  UserEmailAddress,
  EmailId,
  EmailFolder
}
