/*
 * Constants for People API calls, grouped by request: List holds person field names, ContactGroup
 * holds group field names.
 */
namespace PELDEBEX.ServerCluster.Sync.Google;

/// <summary>
/// People API names: the own connections' resource name and the field names of the request masks.
/// </summary>
public static class ContactsApiFields
{
  /// <summary>
  /// The @ is needed because default is a C# keyword.
  /// </summary>
  public const string @default = "people/me";

  public static class List
  {
    public const string metadata = "metadata";
    public const string addresses = "addresses";
    public const string biographies = "biographies";
    public const string names = "names";
    public const string emailAddresses = "emailAddresses";
    public const string organizations = "organizations";
    public const string memberships = "memberships";
    public const string nicknames = "nicknames";
    public const string photos = "photos";
    /// <summary>
    /// The member name differs from its value: the API field is phoneNumbers.
    /// </summary>
    public const string phoneNumberValues = "phoneNumbers";
    public const string urls = "urls";
    public const string birthdays = "birthdays";
  }

  public static class ContactGroup
  {
    public const string name = "name";
    public const string groupType = "groupType";
  }
}
