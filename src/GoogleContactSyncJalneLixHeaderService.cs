using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using PELDEBEX.ServerCluster.Module;
using PELDEBEX.ServerCluster.Sync.Import;
using PELDEBEX.ServerCluster.Sync.Integration;

// ReSharper disable CheckNamespace
namespace PELDEBEX.ServerCluster.Sync.Google
// ReSharper restore CheckNamespace
{
    /// <summary>
    /// The <see cref="GoogleContactSyncJalneLixHeaderService"/> class.
    /// </summary>
    // ReSharper disable RedundantExtendsListEntry
    // ReSharper disable UnusedMember.Global
    public class GoogleContactSyncJalneLixHeaderService : DefaultSyncJalneLixHeaderService<Guid, JalneLixContactHeader, JalneLixContactSyncHeaderInfo>, IGoogleContactSyncJalneLixHeaderService
    {
        #region Field Declarations

        /// <summary>
        /// The contact sync service.
        /// </summary>
        private readonly IContactSyncService contactSyncService;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="GoogleContactSyncJalneLixHeaderService"/> class.
        /// </summary>
        /// <param name="contactSyncService">The <see cref="IContactSyncService"/>.</param>
        // ReSharper disable once SuggestBaseTypeForParameter
        public GoogleContactSyncJalneLixHeaderService(IContactSyncService contactSyncService)
        {
            this.contactSyncService = contactSyncService;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Loads all Google contact JalneLix headers.
        /// </summary>
        /// <param name="account">The specified <see cref="AccountBase"/>.</param>
        /// <param name="originalBaseSyncHeaderInfo">The original <see cref="JalneLixContactSyncHeaderInfo"/>.</param>
        /// <param name="updatingBaseSyncHeaderInfo">The updating <see cref="JalneLixContactSyncHeaderInfo"/>.</param>
        // ReSharper disable once MethodOverloadWithOptionalParameter
        public override async Task<IDictionary<Guid, JalneLixContactHeader>> LoadAllJalneLixHeaders(AccountBase account, JalneLixContactSyncHeaderInfo originalBaseSyncHeaderInfo, JalneLixContactSyncHeaderInfo updatingBaseSyncHeaderInfo)
        {
            // Load all contact headers
            var contactHeaders = await contactSyncService.LoadAllHeaders(account.OwnerId, originalBaseSyncHeaderInfo.LastLoadMaxContactTimestamp);

            // Load headers
            var result = new Dictionary<Guid, JalneLixContactHeader>();
            // The loop reads the lower bound from the original info but raises the watermark on
            // the updating info, so the next run starts after the newest timestamp seen here while
            // this run still uses the stored bound; if nothing is returned, the updating value
            // stays as it was.
            foreach (var contactHeader in contactHeaders)
            {
                // Do we need to set the last max timestamp
                if (updatingBaseSyncHeaderInfo.LastLoadMaxContactTimestamp < contactHeader.Timestamp)
                {
                    // Only ever moves forward: with headers stamped 5, 9 and 7 and a start value
                    // of 4, the watermark ends at 9, regardless of the order they arrive in.
                    updatingBaseSyncHeaderInfo.LastLoadMaxContactTimestamp = contactHeader.Timestamp;
                }

                // Add the header
                result.Add(contactHeader.Id, contactHeader);
            }
            // Add throws on a repeated Id, so the loaded headers must be unique per contact; an
            // empty load gives an empty dictionary.
            return result;
        }

        /// <summary>
        /// Gets the distinctions, the <see cref="JalneLixContactHeader.EmailAddresses"/>.
        /// </summary>
        /// <param name="currentJalneLixHeader">The specified current <see cref="JalneLixContactHeader"/>.</param>
        public override IList<string> GetDistinctions(JalneLixContactHeader currentJalneLixHeader)
        {
            // The email addresses serve as the matching keys between the two sides; the list is
            // returned as is, not copied, so changes made through it reach the header.
            return currentJalneLixHeader.EmailAddresses;
        }

        #endregion
    }
}
