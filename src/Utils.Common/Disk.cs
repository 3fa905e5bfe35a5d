#nullable disable
namespace PELDEBEX.Utils.Common;

public static class Disk
{
  public static void SafeCreateDirectory(string folder)
  {
    Directory.CreateDirectory(folder);
  }

  /// <summary>
  /// Deletes the files in a folder, and in its sub-folders when recursive; the folders stay.
  /// </summary>
  public static void DeleteAllFiles(string folder, bool recursive)
  {
    if (!Directory.Exists(folder)) return;
    var option = recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
    foreach (var file in Directory.GetFiles(folder, "*", option)) File.Delete(file);
  }

  /// <summary>
  /// A new unique file name with the given extension in the folder, as a full path.
  /// </summary>
  public static string GetTempFileNameWithFullPath(string folder, string extension)
  {
    SafeCreateDirectory(folder);
    return Path.GetFullPath(Path.Combine(folder, Guid.NewGuid().ToString("N") + extension));
  }
}
