#nullable disable
namespace PELDEBEX.Utils.Common;

/// <summary>
/// Holds a semaphore until disposed; waiting longer than the timeout throws TimeoutException.
/// </summary>
public sealed class AsyncTimedLock : IDisposable
{
  private static readonly TimeSpan Timeout = TimeSpan.FromMinutes(5);
  private readonly SemaphoreSlim semaphore;

  private AsyncTimedLock(SemaphoreSlim semaphore)
  {
    this.semaphore = semaphore;
  }

  public static async Task<AsyncTimedLock> LockAsync(SemaphoreSlim semaphore)
  {
    if (!await semaphore.WaitAsync(Timeout)) throw new TimeoutException("Timed out waiting for the lock.");
    return new AsyncTimedLock(semaphore);
  }

  public void Dispose()
  {
    semaphore.Release();
  }
}
