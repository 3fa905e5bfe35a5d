namespace PELDEBEX.Utils.Common;

/// <summary>
/// The system clock.
/// </summary>
public class SystemDateTime : IDateTime
{
  public DateTime UtcNow => DateTime.UtcNow;
}
