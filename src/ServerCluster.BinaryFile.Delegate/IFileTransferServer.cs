#nullable disable
namespace PELDEBEX.ServerCluster.BinaryFile.Delegate;

/// <summary>Keeps the product's stored files.</summary>
public interface IFileTransferServer
{
  Guid Store(string filePath);

  /// <summary>The path of a stored file, or null when there is none.</summary>
  string GetPath(Guid binaryFileId);
}
