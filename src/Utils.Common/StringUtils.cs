#nullable disable
namespace PELDEBEX.Utils.Common;

public static class StringUtils
{
  /// <summary>
  /// Compares two strings ignoring case; two nulls are equal.
  /// </summary>
  public static bool EqualsInvariant(this string a, string b)
  {
    return string.Equals(a, b, StringComparison.InvariantCultureIgnoreCase);
  }

  /// <summary>
  /// "INBOX" becomes "Inbox": the first letter upper case, the rest lower case.
  /// </summary>
  public static string ToCapitalCase(this string value)
  {
    if (string.IsNullOrEmpty(value)) return value;
    return char.ToUpperInvariant(value[0]) + value.Substring(1).ToLowerInvariant();
  }
}
