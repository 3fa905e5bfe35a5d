namespace PELDEBEX.ServerCluster.Sync.Import;

/// <summary>
/// The account's switches for one kind of entity: whether it syncs, and which changes are carried
/// from the outside system to the product (FromExternal) and back (FromJalneLix).
/// </summary>
public interface ISyncAccountInfoService
{
  bool IsEntitySyncEnabled(AccountBase account);
  bool IsEntityAddFromExternalEnabled(AccountBase account);
  bool IsEntityUpdateFromExternalEnabled(AccountBase account);
  bool IsEntityDeleteFromExternalEnabled(AccountBase account);
  bool IsEntityAddFromJalneLixEnabled(AccountBase account);
  bool IsEntityUpdateFromJalneLixEnabled(AccountBase account);
  bool IsEntityDeleteFromJalneLixEnabled(AccountBase account);
}
