/*
 * The kinds of file upload; TransferFileInfo carries one value.
 */
#nullable disable
namespace PELDEBEX.ServerCluster.BinaryFile.Delegate;

public enum BinaryFileUploadType
{
  SFS
}
