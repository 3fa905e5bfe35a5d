#nullable disable
using PELDEBEX.ServerCluster.Server.Config;

namespace PELDEBEX.ServerCluster.BinaryFile.Delegate;

/// <summary>Keeps stored files in the "files" folder of the data folder, named by their id.</summary>
public class FileTransferServer : IFileTransferServer
{
  private static string Folder => Path.Combine(AppSettings.DataFolder, "files");

  public Guid Store(string filePath)
  {
    var id = Guid.NewGuid();
    Directory.CreateDirectory(Folder);
    File.Copy(filePath, Path.Combine(Folder, id.ToString()));
    return id;
  }

  public string GetPath(Guid binaryFileId)
  {
    var path = Path.Combine(Folder, binaryFileId.ToString());
    return File.Exists(path) ? path : null;
  }
}
