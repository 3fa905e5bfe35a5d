/*
 * Checks ThrottlingService spacing per key with a 300 ms gap. The first call for a key completes
 * at once, and each later call for that key starts one gap after the previous one. A call for
 * another key is not held. The bounds allow 10 ms below 300 and 600.
 */
using System.Diagnostics;
using PELDEBEX.Utils.Common;

namespace PELDEBEX.ServerCluster.Sync.Google.Tests;

public class ThrottlingServiceTests
{
  [Fact]
  public async Task CallsWithOneKeyStartAGapApartWhileAnotherKeyGoesThrough()
  {
    var throttling = new ThrottlingService<Guid>();
    var (key, otherKey, gap) = (Guid.NewGuid(), Guid.NewGuid(), TimeSpan.FromMilliseconds(300));
    var clock = Stopwatch.StartNew();

    var first = throttling.Throttle(key, gap);
    var second = throttling.Throttle(key, gap);
    var third = throttling.Throttle(key, gap);
    var other = throttling.Throttle(otherKey, gap);

    Assert.True(first.IsCompleted && other.IsCompleted);
    Assert.False(second.IsCompleted);
    await second;
    Assert.InRange(clock.Elapsed.TotalMilliseconds, 290, double.MaxValue);
    await third;
    Assert.InRange(clock.Elapsed.TotalMilliseconds, 590, double.MaxValue);
  }
}
