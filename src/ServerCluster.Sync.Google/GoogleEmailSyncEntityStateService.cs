#nullable disable
using System.Linq.Expressions;
using PELDEBEX.ServerCluster.Sync.Import;
using PELDEBEX.ServerCluster.Sync.Integration;

namespace PELDEBEX.ServerCluster.Sync.Google;

/// <summary>
/// The mail sync states of each account (by its email address).
/// </summary>
public class GoogleEmailSyncEntityStateService : DefaultSyncEntityStateService<Guid, JalneLixEmailHeader, string, GoogleEmailHeader, GoogleEmailSyncEntityState>, IGoogleEmailSyncEntityStateService
{
  public GoogleEmailSyncEntityStateService(IGoogleEmailSyncEntityStateDao googleEmailSyncEntityStateDao) : base(googleEmailSyncEntityStateDao)
  {
  }

  protected override Expression<Func<GoogleEmailSyncEntityState, bool>> GetCommonWhereClause(AccountBase account)
  {
    var googleAccount = (GoogleAccount)account;
    return entityState => entityState != null && entityState.UserName == googleAccount.EmailAddress;
  }

  /// <summary>
  /// Stores the link as a synced state of that account, replacing an earlier one for the Google id.
  /// </summary>
  public void LinkedToGoogleEmail(string accountEmailAddress, string googleId, Guid jalneLixEmailId, DateTime emailTimestamp)
  {
    m_objectDao.Delete(e => e.UserName == accountEmailAddress && e.CurrentExternalHeader != null && e.CurrentExternalHeader.Id == googleId);
    m_objectDao.Insert(new GoogleEmailSyncEntityState
    {
      RealId = Guid.NewGuid(), UserName = accountEmailAddress, State = SyncEntityState.Synced, LastSyncTime = DateTime.UtcNow,
      CurrentJalneLixHeader = new JalneLixEmailHeader { Id = jalneLixEmailId, Timestamp = emailTimestamp },
      CurrentExternalHeader = new GoogleEmailHeader { Id = googleId, Timestamp = emailTimestamp },
      LastSyncJalneLixTimestamp = emailTimestamp, LastSyncExternalTimestamp = emailTimestamp
    });
  }
}
