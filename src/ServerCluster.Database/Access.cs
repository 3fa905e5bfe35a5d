#nullable disable
using Newtonsoft.Json.Linq;
using PELDEBEX.ServerCluster.Server.Config;

namespace PELDEBEX.ServerCluster.Database;

/// <summary>
/// Read access to the product's data: the JSON stores of the data folder, each read once per access.
/// </summary>
public class Access : IDisposable
{
  private readonly Dictionary<string, JArray> stores = new();

  public static Access NewAccess(string resourceBasePath)
  {
    return new Access();
  }

  /// <summary>The rows of one store file of the data folder (empty when it does not exist).</summary>
  public JArray Load(string fileName)
  {
    if (!stores.TryGetValue(fileName, out var rows))
    {
      var path = Path.Combine(AppSettings.DataFolder, fileName);
      stores[fileName] = rows = File.Exists(path) ? JArray.Parse(File.ReadAllText(path)) : new JArray();
    }
    return rows;
  }

  public void Dispose()
  {
    stores.Clear();
  }
}
