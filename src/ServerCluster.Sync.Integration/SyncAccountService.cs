using PELDEBEX.ServerCluster.Server.Config;
using PELDEBEX.Utils.Json;

namespace PELDEBEX.ServerCluster.Sync.Integration;

/// <summary>
/// Reads the Google accounts from accounts.json in the data folder (a JSON array of GoogleAccount);
/// no file means no accounts.
/// </summary>
public class SyncAccountService : ISyncAccountService
{
  public Task<IList<GoogleAccount>> LoadAllGoogleAccount()
  {
    var file = Path.Combine(AppSettings.DataFolder, "accounts.json");
    IList<GoogleAccount> accounts = File.Exists(file) ? File.ReadAllText(file).FromJson<List<GoogleAccount>>() : new List<GoogleAccount>();
    return Task.FromResult(accounts);
  }
}
