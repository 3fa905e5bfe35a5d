/*
 * Leaves seven answers per account to each subclass: whether the entity syncs at all, and whether
 * adds, updates and deletes may flow from the external side or from JalneLix.
 */
namespace PELDEBEX.ServerCluster.Sync.Import;

/// <summary>
/// Base of the per-domain account switches.
/// </summary>
public abstract class DefaultSyncAccountInfoService : ISyncAccountInfoService
{
  public abstract bool IsEntitySyncEnabled(AccountBase account);
  public abstract bool IsEntityAddFromExternalEnabled(AccountBase account);
  public abstract bool IsEntityUpdateFromExternalEnabled(AccountBase account);
  public abstract bool IsEntityDeleteFromExternalEnabled(AccountBase account);
  public abstract bool IsEntityAddFromJalneLixEnabled(AccountBase account);
  public abstract bool IsEntityUpdateFromJalneLixEnabled(AccountBase account);
  public abstract bool IsEntityDeleteFromJalneLixEnabled(AccountBase account);
}
