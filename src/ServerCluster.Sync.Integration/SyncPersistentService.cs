using PELDEBEX.ServerCluster.Server.Config;
using PELDEBEX.Utils.Json;

#nullable disable
namespace PELDEBEX.ServerCluster.Sync.Integration;

/// <summary>
/// The key/value store in persistent.json in the data folder: key -> (data, version).
/// </summary>
public class SyncPersistentService : ISyncPersistentService
{
  private static readonly object Gate = new object();

  private static string FilePath => Path.Combine(AppSettings.DataFolder, "persistent.json");

  public Task<(string Data, int Version)> GetPersistentData(string key)
  {
    lock (Gate)
    {
      return Task.FromResult(Load().TryGetValue(key, out var entry) ? (entry.Data, entry.Version) : ((string)null, 0));
    }
  }

  public Task UpdatePersistentData(string key, string data)
  {
    return UpdatePersistentData(key, data, 0, true);
  }

  public Task UpdatePersistentData(string key, string data, int version, bool force)
  {
    lock (Gate)
    {
      var entries = Load();
      var stored = entries.TryGetValue(key, out var entry) ? entry.Version : 0;
      if (!force && version != stored)
        return Task.FromException(new InvalidOperationException($"Stale version {version} of '{key}', stored is {stored}"));
      entries[key] = new Entry { Data = data, Version = stored + 1 };
      Save(entries);
      return Task.CompletedTask;
    }
  }

  public Task DeletePersistentData(string key)
  {
    lock (Gate)
    {
      var entries = Load();
      if (entries.Remove(key)) Save(entries);
      return Task.CompletedTask;
    }
  }

  private static Dictionary<string, Entry> Load()
  {
    return File.Exists(FilePath) ? File.ReadAllText(FilePath).FromJson<Dictionary<string, Entry>>() : new Dictionary<string, Entry>();
  }

  private static void Save(Dictionary<string, Entry> entries)
  {
    Directory.CreateDirectory(AppSettings.DataFolder);
    File.WriteAllText(FilePath, entries.ToJson());
  }

  private class Entry
  {
    public string Data { get; set; }
    public int Version { get; set; }
  }
}
