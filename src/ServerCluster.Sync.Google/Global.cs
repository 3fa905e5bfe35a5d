/*
 * Message texts as constants, so throwing code shares one wording per case.
 */
#nullable disable
namespace PELDEBEX.ServerCluster.Sync.Google;

/// <summary>Exception messages of the converters.</summary>
public static class Global
{
  public const string NullParameterMessage = "The parameter is null.";
  public const string InvalidSubObjectMessage = "The object it holds is missing.";
  public const string InvalidSubObjectTypeMessage = "The object it holds has no entry.";
  /// <summary>
  /// Unlike the others, this message is specific to recurring series.
  /// </summary>
  public const string NullSubObjectMessage = "The recurrence of the series is missing.";
}
