#nullable disable
namespace PELDEBEX.ServerCluster.Sync.Integration;

/// <summary>
/// Change times of the product's stores rise strictly, so that a load of the changes since the last
/// time seen misses none.
/// </summary>
internal static class ChangeTime
{
  /// <summary>Now, or just after the latest stored time while the clock has not passed it.</summary>
  public static DateTime After(IEnumerable<DateTime> storedTimes)
  {
    var last = storedTimes.DefaultIfEmpty().Max();
    var now = DateTime.UtcNow;
    return now > last ? now : last.AddTicks(1);
  }
}
