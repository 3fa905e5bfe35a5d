using Newtonsoft.Json;

#nullable disable
namespace PELDEBEX.Utils.Json;

/// <summary>
/// JSON as the product stores it: public fields and properties, dates kept in UTC, the same text
/// for the same value.
/// </summary>
public static class JsonUtils
{
  private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
  {
    DateTimeZoneHandling = DateTimeZoneHandling.Utc
  };

  public static string ToJson(this object value)
  {
    return JsonConvert.SerializeObject(value, Settings);
  }

  public static T FromJson<T>(this string json)
  {
    return JsonConvert.DeserializeObject<T>(json, Settings);
  }
}
