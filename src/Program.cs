#nullable disable
namespace PELDEBEX.ServerCluster.Sync.Google;

public static class Program
{
  public static int Main(string[] args)
  {
    return 0;
  }
}
