/*
 * Passes file requests to an IFileTransferServer: GetFile returns the server's path for an id,
 * UploadFile stores the file at FilePath and returns its new id.
 */
#nullable disable
namespace PELDEBEX.ServerCluster.BinaryFile.Delegate;

public class FileTransferClient : ILocalFileTransferClient
{
  private readonly IFileTransferServer server;

  public FileTransferClient(IFileTransferServer server, string serverAddress)
  {
    this.server = server;
  }

  public string GetFile(Guid binaryFileId)
  {
    return server.GetPath(binaryFileId);
  }

  public Guid UploadFile(TransferFileInfo transferFileInfo)
  {
    return server.Store(transferFileInfo.FilePath);
  }
}
