namespace PELDEBEX.ServerCluster.Sync.Google;

public static class ContactGroupName
{
  /// <summary>The contact group that holds the contacts the product writes.</summary>
  public const string JALNELIX_GROUP = "JalneLix";
}
