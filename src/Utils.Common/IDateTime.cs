namespace PELDEBEX.Utils.Common;

/// <summary>
/// The clock the services read, so that tests can set the time.
/// </summary>
public interface IDateTime
{
  DateTime UtcNow { get; }
}
