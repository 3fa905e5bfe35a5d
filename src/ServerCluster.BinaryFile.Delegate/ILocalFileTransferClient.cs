/*
 * Gets a stored file's path by id and uploads a file, returning its id.
 */
#nullable disable
namespace PELDEBEX.ServerCluster.BinaryFile.Delegate;

public interface ILocalFileTransferClient
{
  string GetFile(Guid binaryFileId);
  Guid UploadFile(TransferFileInfo transferFileInfo);
}
