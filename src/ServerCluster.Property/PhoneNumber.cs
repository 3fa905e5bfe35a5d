#nullable disable
namespace PELDEBEX.ServerCluster.Property;

/// <summary>
/// A phone number kept in its parts; FormattedFullNumber is blank when there is no number.
/// </summary>
[Serializable]
public class PhoneNumber
{
  public string CountryCode { get; set; }
  public string AreaCode { get; set; }
  public string LocalNumber { get; set; }
  public string Extension { get; set; }
  public string Label { get; set; }
  public bool IsSupportSMS { get; set; }
  public bool IsDefault { get; set; }

  public string FormattedFullNumber => PhoneNumberUtil.Format(CountryCode, AreaCode, LocalNumber, Extension);
}
