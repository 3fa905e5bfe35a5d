/*
 * Keeps one dictionary of key to entry, and every call opens it through JsonUtils.ChangeFile, with
 * write set to true for updates and deletes. An absent key counts as version 0, and each write
 * raises the version by one.
 */
using PELDEBEX.ServerCluster.Server.Config;
using PELDEBEX.Utils.Json;

#nullable disable
namespace PELDEBEX.ServerCluster.Sync.Integration;

/// <summary>
/// The key/value store in persistent.json in the data folder: key -> (data, version).
/// </summary>
public class SyncPersistentService : ISyncPersistentService
{
  private static string FilePath => Path.Combine(AppSettings.DataFolder, "persistent.json");

  public Task<(string Data, int Version)> GetPersistentData(string key)
  {
    return Task.FromResult(Change(entries => entries.TryGetValue(key, out var entry) ? (entry.Data, entry.Version) : ((string)null, 0), false));
  }

  public Task UpdatePersistentData(string key, string data)
  {
    // Forced, so this update never fails on the version, but it still raises the stored version.
    return UpdatePersistentData(key, data, 0, true);
  }

  public Task UpdatePersistentData(string key, string data, int version, bool force)
  {
    return Task.FromResult(Change(entries =>
    {
      var stored = entries.TryGetValue(key, out var entry) ? entry.Version : 0;
      // Example: if version 3 is stored, passing 2 without force throws, while passing 3 stores
      // version 4.
      if (!force && version != stored) throw new InvalidOperationException($"Stale version {version} of '{key}', stored is {stored}");
      entries[key] = new Entry { Data = data, Version = stored + 1 };
      return true;
    }, true));
  }

  public Task DeletePersistentData(string key)
  {
    // After a delete the key counts as version 0 again, so its next write gets version 1.
    return Task.FromResult(Change(entries => entries.Remove(key), true));
  }

  private static T Change<T>(Func<Dictionary<string, Entry>, T> action, bool write)
  {
    return JsonUtils.ChangeFile(FilePath, action, write);
  }

  private class Entry
  {
    public string Data { get; set; }
    public int Version { get; set; }
  }
}
