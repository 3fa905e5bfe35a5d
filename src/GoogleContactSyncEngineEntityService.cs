using System;
using PELDEBEX.ServerCluster.Sync.Import;
using PELDEBEX.ServerCluster.Sync.Integration;

namespace PELDEBEX.ServerCluster.Sync.Google
{
    /// <summary>
    /// Define Contact external sync business logic
    /// </summary>
    public class GoogleContactSyncEngineEntityService : DefaultSyncEngineEntityService<Guid, JalneLixContactHeader, JalneLixContact, string, GoogleContactHeader, GoogleContact, GoogleContactSyncEntityState, GoogleContactSyncInfo>,
        IGoogleContactSyncEngineEntityService
    {
        /// <summary>
        /// External source name for this external sync system
        /// </summary>
        protected override string ExternalSourceName => ExternalSources.Google;

        /// <summary>
        /// Contact Sync engine entity service contructor
        /// </summary>
        /// <param name="accountInfoService">Account info service</param>
        /// <param name="syncJalneLixEntityService">Sync jalnelix entity service</param>
        /// <param name="syncExternalEntityService">Sync external entity service</param>
        /// <param name="syncEngineConvertService">Sync entity convert service</param>
        /// <param name="syncEngineEntityStateService">Sync entity state service</param>
        public GoogleContactSyncEngineEntityService(IGoogleContactSyncAccountInfoService accountInfoService,
            IGoogleContactSyncJalneLixEntityService syncJalneLixEntityService,
            IGoogleContactSyncExternalEntityService syncExternalEntityService,
            IGoogleContactSyncEngineConvertService syncEngineConvertService,
            IGoogleContactSyncEngineEntityStateService syncEngineEntityStateService)
            : base(accountInfoService, syncJalneLixEntityService, syncExternalEntityService, syncEngineConvertService, syncEngineEntityStateService)
        {
        }

        /// <summary>
        /// Get display name for jalnelix entity
        /// </summary>
        /// <param name="jalneLixEntity">Jalnelix entity</param>
        /// <returns>Display name</returns>
        protected override string GetDisplayName(JalneLixContact jalneLixEntity)
        {
            // Fall back to the contact id when the contact's text form is null, empty or
            // whitespace, so a display name is never blank.
            var displayName = jalneLixEntity.ContactLong.Contact.ToString();

            if (!string.IsNullOrWhiteSpace(displayName))
            {
                return displayName;
            }

            // The id is always available even when the name fields are empty, so it gives a stable
            // label for logs and conflicts.
            return jalneLixEntity.ContactLong.Contact.Id.ToString();
        }

        /// <summary>
        /// Get display name for external entity
        /// </summary>
        /// <param name="externalEntity">Google People Api person contact</param>
        /// <returns>Display name</returns>
        protected override string GetDisplayName(GoogleContact externalEntity)
        {
            // GetMainName picks the person's primary name entry, and its DisplayName may be empty
            // for contacts saved without a name.
            var displayName = externalEntity.Contact.GetMainName().DisplayName;

            if (!string.IsNullOrWhiteSpace(displayName))
            {
                return displayName;
            }

            // ResourceName is the People API identifier, so it is never empty and it stays unique
            // within the account.
            return externalEntity.Contact.ResourceName;
        }
    }
}
