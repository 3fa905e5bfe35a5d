using System;
using System.Linq.Expressions;
using PELDEBEX.ServerCluster.Module;
using PELDEBEX.ServerCluster.Sync.Import;
using PELDEBEX.ServerCluster.Sync.Integration;

// ReSharper disable CheckNamespace
namespace PELDEBEX.ServerCluster.Sync.Google
// ReSharper restore CheckNamespace
{
    /// <summary>
    /// The <see cref="GoogleContactSyncEntityStateService"/> class.
    /// </summary>
    // ReSharper disable once RedundantExtendsListEntry
    public class GoogleContactSyncEntityStateService : DefaultSyncEntityStateService<Guid, JalneLixContactHeader, string, GoogleContactHeader, GoogleContactSyncEntityState>, IGoogleContactSyncEntityStateService
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="GoogleContactSyncEntityStateService"/> class.
        /// </summary>
        /// <param name="googleContactSyncEntityStateDao">The <see cref="IGoogleContactSyncEntityStateDao"/>.</param>
        public GoogleContactSyncEntityStateService(IGoogleContactSyncEntityStateDao googleContactSyncEntityStateDao) : base(googleContactSyncEntityStateDao)
        {
            // Can't touch this
        }

        #endregion

        #region Methods

        /// <summary>
        /// Gets the common <see cref="Expression"/> where clause.
        /// </summary>
        /// <param name="account">The specified <see cref="AccountBase"/>.</param>
        protected override Expression<Func<GoogleContactSyncEntityState, Boolean>> GetCommonWhereClause(AccountBase account)
        {
            // The cast throws if any other account type is passed, so this service must only be
            // called with Google accounts.
            var googleAccount = (GoogleAccount)account;
            // Every query is limited to the states of this account's email address, which keeps
            // the sync records of different users apart.
            return entityState => entityState != null && entityState.UserName == googleAccount.EmailAddress;
        }

        #endregion
    }
}
