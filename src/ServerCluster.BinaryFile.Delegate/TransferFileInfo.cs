/*
 * Immutable description of a file to upload: local path, file name, owning entity and upload kind,
 * all set by the constructor.
 */
#nullable disable
namespace PELDEBEX.ServerCluster.BinaryFile.Delegate;

public class TransferFileInfo
{
  public TransferFileInfo(string filePath, string fileName, Object.Entity owner, BinaryFileUploadType uploadType)
  {
    FilePath = filePath;
    FileName = fileName;
    Owner = owner;
    UploadType = uploadType;
  }

  public string FilePath { get; }
  public string FileName { get; }
  public Object.Entity Owner { get; }
  public BinaryFileUploadType UploadType { get; }
}
