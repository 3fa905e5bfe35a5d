namespace PELDEBEX.ServerCluster.Sync.Google;

public static class GoogleContext
{
  /// <summary>The user id of the account that owns the credential.</summary>
  public const string CurrentUserRequest = "me";
}
