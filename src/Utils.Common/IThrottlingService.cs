namespace PELDEBEX.Utils.Common;

/// <summary>
/// Spaces calls with the same key: Throttle returns once at least the gap has passed since the start
/// of the previous call with that key.
/// </summary>
public interface IThrottlingService<TKey>
{
  Task Throttle(TKey key, TimeSpan gap);
}
