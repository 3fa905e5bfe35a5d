/*
 * Names of the account kinds the sync knows; here only Google.
 */
namespace PELDEBEX.ServerCluster.Sync;

public static class AccountType
{
  public const string Google = "Google";
}
