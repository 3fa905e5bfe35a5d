#nullable disable
namespace PELDEBEX.ServerCluster.Module;

/// <summary>
/// The outcome of testing an account's credentials.
/// </summary>
public class TestResult
{
  public bool Successful { get; set; }
  public string Message { get; set; }
}
