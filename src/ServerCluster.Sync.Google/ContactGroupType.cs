/*
 * People API group type of contact groups that users define themselves.
 */
namespace PELDEBEX.ServerCluster.Sync.Google;

public static class ContactGroupType
{
  public const string USER_CONTACT_GROUP = "USER_CONTACT_GROUP";
}
