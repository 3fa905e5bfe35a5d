using System.Collections.Concurrent;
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
  private static readonly ConcurrentDictionary<string, object> FileLocks = new ConcurrentDictionary<string, object>();

  public static string ToJson(this object value)
  {
    return JsonConvert.SerializeObject(value, Settings);
  }

  public static T FromJson<T>(this string json)
  {
    return JsonConvert.DeserializeObject<T>(json, Settings);
  }

  /// <summary>
  /// Reads the file's value (a new one when there is none), applies the action and, when write, stores
  /// the value again, one caller per file at a time. The new text replaces the file only once written in full.
  /// </summary>
  public static TResult ChangeFile<T, TResult>(string path, Func<T, TResult> action, bool write) where T : new()
  {
    lock (FileLocks.GetOrAdd(Path.GetFullPath(path), _ => new object()))
    {
      var value = File.Exists(path) ? File.ReadAllText(path).FromJson<T>() ?? new T() : new T();
      var result = action(value);
      if (write)
      {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
        File.WriteAllText(path + ".tmp", value.ToJson());
        if (File.Exists(path)) File.Replace(path + ".tmp", path, null);
        else File.Move(path + ".tmp", path);
      }
      return result;
    }
  }
}
