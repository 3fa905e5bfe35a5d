#nullable disable
namespace PELDEBEX.Utils.Web;

public static class WebUtils
{
  /// <summary>The folder local resources of HTML bodies are resolved against.</summary>
  public static string ResourceBasePath { get; set; } = AppDomain.CurrentDomain.BaseDirectory;
}
