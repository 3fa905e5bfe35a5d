#nullable disable
using MimeKit;

namespace PELDEBEX.Utils.Web;

/// <summary>
/// An HTML body kept as an MHT file: a multipart/related MIME document whose root is the HTML.
/// </summary>
public static class MhtUtils
{
  /// <summary>Writes the HTML into a new temporary .mht file and returns its path.</summary>
  public static string ConvertHtmlBodyToMhtFile(string html, string resourceBasePath)
  {
    var related = new MultipartRelated { Root = new TextPart("html") { Text = html } };
    var message = new MimeMessage { Body = related };
    var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".mht");
    message.WriteTo(path);
    return path;
  }

  /// <summary>Reads the HTML part of an .mht file.</summary>
  public static string GetHtmlBodyFromMhtFile(string mhtFilePath, string resourceBasePath)
  {
    return MimeMessage.Load(mhtFilePath).HtmlBody;
  }
}
