/*
 * Names of mail sources; Google is the only one defined here.
 */
namespace PELDEBEX.Utils.Mail;

public static class MailSource
{
  public const string Google = "Google";
}
