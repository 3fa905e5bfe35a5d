using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

#nullable disable
namespace PELDEBEX.Utils.Common;

/// <summary>
/// Hands out loggers from the one logger factory of the process, which the start sets.
/// </summary>
public static class AppLogger
{
  public static ILoggerFactory LoggerFactory { get; set; } = NullLoggerFactory.Instance;

  public static ILogger CreateLogger(Type type)
  {
    return LoggerFactory.CreateLogger(type?.FullName ?? "PELDEBEX");
  }
}
