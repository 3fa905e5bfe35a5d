namespace PELDEBEX.Utils.Mail;

public static class InternalEmailHeaderType
{
  /// <summary>
  /// The X- header name the product's mail importer reads, e.g. "X-JalneLix-EmailFolder".
  /// </summary>
  public static string GetHeaderName(EmailHeaderType headerType)
  {
    return "X-JalneLix-" + headerType;
  }
}
