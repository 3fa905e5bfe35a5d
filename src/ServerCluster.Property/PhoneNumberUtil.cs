using PhoneNumbers;

#nullable disable
namespace PELDEBEX.ServerCluster.Property;

/// <summary>
/// Splits phone numbers into their parts and joins them again, through libphonenumber.
/// </summary>
public static class PhoneNumberUtil
{
  private static readonly PhoneNumbers.PhoneNumberUtil Util = PhoneNumbers.PhoneNumberUtil.GetInstance();

  /// <summary>
  /// A number without a country prefix is read as one of the default country (ISO2); a number that
  /// cannot be read is kept whole as the local number.
  /// </summary>
  public static (string countryCode, string areaCode, string localNumber, string extension) Parse(string number, string defaultCountryCode)
  {
    try
    {
      var parsed = Util.Parse(number, string.IsNullOrWhiteSpace(defaultCountryCode) ? "ZZ" : defaultCountryCode.Trim().ToUpperInvariant());
      var national = Util.GetNationalSignificantNumber(parsed);
      var areaLength = Util.GetLengthOfGeographicalAreaCode(parsed);
      return (parsed.CountryCode.ToString(), areaLength > 0 ? national.Substring(0, areaLength) : null,
        national.Substring(areaLength), string.IsNullOrEmpty(parsed.Extension) ? null : parsed.Extension);
    }
    catch (NumberParseException)
    {
      return (null, null, number?.Trim(), null);
    }
  }

  /// <summary>
  /// The number in international form ("+1 650-253-0000 ext. 12"), or its parts as given when it
  /// has no country code or cannot be read; blank when there is no local number.
  /// </summary>
  public static string Format(string countryCode, string areaCode, string localNumber, string extension)
  {
    if (string.IsNullOrWhiteSpace(localNumber)) return string.Empty;
    var text = string.Join(" ", new[] { areaCode, localNumber }.Where(e => !string.IsNullOrWhiteSpace(e)));
    if (!string.IsNullOrWhiteSpace(countryCode))
    {
      try
      {
        text = Util.Format(Util.Parse($"+{countryCode.Trim().TrimStart('+')}{areaCode}{localNumber}", "ZZ"), PhoneNumberFormat.INTERNATIONAL);
      }
      catch (NumberParseException)
      {
        text = $"+{countryCode.Trim().TrimStart('+')} {text}";
      }
    }
    return string.IsNullOrWhiteSpace(extension) ? text : $"{text} ext. {extension}";
  }

  public static bool IsSupportSMS(string label)
  {
    return label != null && (label.IndexOf("mobile", StringComparison.OrdinalIgnoreCase) >= 0 || label.IndexOf("cell", StringComparison.OrdinalIgnoreCase) >= 0);
  }
}
