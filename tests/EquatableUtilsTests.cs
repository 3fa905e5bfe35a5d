using PELDEBEX.Utils.Common;

namespace PELDEBEX.ServerCluster.Sync.Google.Tests;

public class EquatableUtilsTests
{
  [Fact]
  public void EqualToComparesSequencesElementWise()
  {
    IList<string> a = new List<string> { "INBOX", "Label_1" };
    IList<string> b = new[] { "INBOX", "Label_1" };
    Assert.True(a.EqualTo(b));
    Assert.False(a.EqualTo(new List<string> { "INBOX" }));
  }
}
