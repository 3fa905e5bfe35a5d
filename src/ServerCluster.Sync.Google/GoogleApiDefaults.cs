global using static PELDEBEX.ServerCluster.Sync.Google.GoogleApiDefaults;

namespace PELDEBEX.ServerCluster.Sync.Google;

/// <summary>
/// Request values the API services name without declaring them.
/// </summary>
public static class GoogleApiDefaults
{
  /// <summary>The Gmail user id of the account that owns the credential.</summary>
  public const string Me = "me";

  /// <summary>The People fields a contact update writes (those the contact converter fills).</summary>
  public const string ContactsApiUpdateFields = "names,biographies,birthdays,urls,organizations,emailAddresses,phoneNumbers,addresses";
}
