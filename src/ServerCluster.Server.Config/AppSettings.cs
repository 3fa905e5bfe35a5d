using System.Configuration;

#nullable disable
namespace PELDEBEX.ServerCluster.Server.Config;

/// <summary>
/// The settings of App.config (appSettings). An empty or missing value reads as null, so the code
/// keeps its own default. Tests set DataFolder to a folder of their own.
/// </summary>
public static class AppSettings
{
  private static string dataFolder;

  public static string Get(string key)
  {
    var value = ConfigurationManager.AppSettings[key];
    return string.IsNullOrWhiteSpace(value) ? null : value;
  }

  /// <summary>
  /// The folder the product's own data is kept in (JSON files).
  /// </summary>
  public static string DataFolder
  {
    get => dataFolder ??= Path.GetFullPath(Get("DataFolder") ?? "data");
    set => dataFolder = value;
  }
}
