/*
 * Checks SyncPersistentService's versioned store in a new data folder. A missing key reads as
 * (null, 0), and each write raises the version by one. A write naming a stale version throws
 * unless forced, and a delete returns the key to (null, 0).
 */
using PELDEBEX.ServerCluster.Server.Config;
using PELDEBEX.ServerCluster.Sync.Integration;

namespace PELDEBEX.ServerCluster.Sync.Google.Tests;

public class SyncPersistentServiceTests
{
  [Fact]
  public async Task EachWriteRaisesTheVersionAndAStaleWriteIsRefusedUnlessForced()
  {
    AppSettings.DataFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
    var store = new SyncPersistentService();
    Assert.Equal((null, 0), await store.GetPersistentData("k"));
    await store.UpdatePersistentData("k", "a", 0, false);
    await store.UpdatePersistentData("k", "b");
    Assert.Equal(("b", 2), await store.GetPersistentData("k"));
    await Assert.ThrowsAsync<InvalidOperationException>(() => store.UpdatePersistentData("k", "c", 1, false));
    await store.UpdatePersistentData("k", "c", 1, true);
    await store.DeletePersistentData("k");
    Assert.Equal((null, 0), await store.GetPersistentData("k"));
  }
}
