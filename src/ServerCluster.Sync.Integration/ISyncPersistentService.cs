#nullable disable
namespace PELDEBEX.ServerCluster.Sync.Integration;

/// <summary>
/// Key/value store of the sync state. A key that holds nothing reads as (null, 0); each write
/// raises the version, and a write that passes a stale version without force is refused.
/// </summary>
public interface ISyncPersistentService
{
  Task<(string Data, int Version)> GetPersistentData(string key);
  Task UpdatePersistentData(string key, string data);
  Task UpdatePersistentData(string key, string data, int version, bool force);
  Task DeletePersistentData(string key);
}
