namespace PELDEBEX.Utils.Common;

/// <summary>
/// Gives each call a start time at least the gap after the previous start with the same key, and waits
/// for it; calls with other keys do not wait for each other.
/// </summary>
public class ThrottlingService<TKey> : IThrottlingService<TKey>
{
  private readonly Dictionary<TKey, DateTime> nextStarts = new Dictionary<TKey, DateTime>();

  public Task Throttle(TKey key, TimeSpan gap)
  {
    TimeSpan wait;
    lock (nextStarts)
    {
      var now = DateTime.UtcNow;
      var start = nextStarts.TryGetValue(key, out var next) && next > now ? next : now;
      nextStarts[key] = start + gap;
      wait = start - now;
    }
    return wait > TimeSpan.Zero ? Task.Delay(wait) : Task.CompletedTask;
  }
}
