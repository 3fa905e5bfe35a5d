/*
 * Connects the generic contact sync base class to the Google People API through
 * IGoogleContactApiService. Each operation takes the token id from the account, calls the API
 * service and wraps the resulting Person in a GoogleContact. Save puts the contact into the group
 * returned by GetOrCreateJalneLixGroup before creating it. Save and Update then upload or delete
 * the photo, and read the contact again when the photo changed so the returned Person includes
 * that change.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;
using Google.Apis.Calendar.v3;
using Google.Apis.Oauth2.v2;
using Google.Apis.PeopleService.v1;
using Google.Apis.PeopleService.v1.Data;
using Microsoft.Extensions.Logging;
using PELDEBEX.ServerCluster.Module;
using PELDEBEX.ServerCluster.Sync.Google.Auth;
using PELDEBEX.ServerCluster.Sync.Import;
using PELDEBEX.Utils.Common;

namespace PELDEBEX.ServerCluster.Sync.Google
{
    public class GoogleContactSyncExternalEntityService
        : DefaultSyncExternalEntityService<string, GoogleContactHeader, GoogleContact>, IGoogleContactSyncExternalEntityService
    {
        private static readonly ILogger _logger = AppLogger.CreateLogger(MethodBase.GetCurrentMethod()?.DeclaringType);

        private readonly IGoogleContactApiService _googleContactApiService;

        public GoogleContactSyncExternalEntityService(IGoogleContactApiService googleContactApiService, IDateTime dateTime) : base(dateTime)
        {
            _googleContactApiService = googleContactApiService;
        }

        /// <summary>
        /// Needs two remote calls, because the photo request takes the contact returned by the
        /// first call.
        /// </summary>
        public override async Task<GoogleContact> Get(AccountBase account, string id)
        {
            var googleTokenId = GetGoogleTokenId(account);
            var contact = await _googleContactApiService.Get(googleTokenId, id);
            var photoBytes = await _googleContactApiService.GetPhoto(googleTokenId, contact);
            return new GoogleContact { Contact = contact, PhotoBytes = photoBytes };
        }

        public override async Task<GoogleContact> Save(AccountBase account, GoogleContact entity)
        {
            var googleTokenId = GetGoogleTokenId(account);

            var jalneLixGroup = await _googleContactApiService.GetOrCreateJalneLixGroup(googleTokenId);
            // This changes the caller's entity.Contact in place, so calling Save twice with the
            // same entity adds the membership twice.
            entity.Contact.Memberships.Add(BuildMembershipWithJalneLixContactGroup(jalneLixGroup));

            var googleEntity = await _googleContactApiService.Save(googleTokenId, entity.Contact);
            // A photo failure during Save is logged and swallowed, so the contact that was already
            // created is still returned. Update has no such guard, and an UpdatePhoto error there
            // reaches the caller.
            try
            {
                if (await AddOrRemovePhoto(googleTokenId, entity, googleEntity))
                    googleEntity = await _googleContactApiService.Get(googleTokenId, googleEntity.ResourceName);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"(GoogleContactSyncExternalEntityService.Save) Error while AddOrRemovePhoto for google contact with id='{googleEntity.ResourceName}'");
            }

            // PhotoBytes is left unset here, unlike in Get.
            return new GoogleContact { Contact = googleEntity };
        }

        public override async Task<GoogleContact> Update(AccountBase account, GoogleContact entity)
        {
            var googleTokenId = GetGoogleTokenId(account);

            var googleEntity = await _googleContactApiService.Update(googleTokenId, entity.Contact);
            // If the photo changed, the contact is fetched again so its photo data and updated
            // time match the server.
            if (await AddOrRemovePhoto(googleTokenId, entity, googleEntity))
                googleEntity = await _googleContactApiService.Get(googleTokenId, googleEntity.ResourceName);

            return new GoogleContact { Contact = googleEntity };
        }

        /// <summary>
        /// Returns true only when the remote photo was actually changed. If the entity has a photo,
        /// it is uploaded and any error propagates. Otherwise, an existing remote photo is deleted.
        /// A failed delete is logged and returns false, so the caller skips the extra read.
        /// </summary>
        private async Task<bool> AddOrRemovePhoto(Guid googleTokenId, GoogleContact entity, Person person)
        {
            if (entity.HasPhoto)
            {
                await _googleContactApiService.UpdatePhoto(googleTokenId, person.ResourceName, entity.PhotoBytes);
                return true;
            }

            if (person.HasPhoto())
            {
                try
                {
                    await _googleContactApiService.DeletePhoto(googleTokenId, person.ResourceName);
                    return true;
                }
                catch(Exception ex)
                {
                    _logger.LogError(ex, $"(GoogleContactSyncExternalEntityService.AddOrRemovePhoto) Error during DeletePhoto for person with id='{person.ResourceName}'");
                }
            }

            return false;
        }

        public override async Task Delete(AccountBase account, string id)
        {
            var googleTokenId = GetGoogleTokenId(account);

            await _googleContactApiService.Delete(googleTokenId, id);
        }

        public override string GetId(GoogleContact entity)
        {
            return entity.Contact.ResourceName;
        }

        public override GoogleContactHeader GetEntityHeader(AccountBase account, GoogleContact entity, bool isDeleteOperation)
        {
            // Timestamp comes from the contact's updated time, read through m_dateTime, which the
            // base constructor gets from the injected IDateTime. Delete operations are flagged
            // through IsRemoved.
            return new GoogleContactHeader
            {
                Id = entity.Contact.ResourceName,
                Timestamp = entity.Contact.GetUpdatedTime(m_dateTime),
                IsRemoved = isDeleteOperation,
                EmailAddresses = entity.Contact.GetEmailAddresses()
            };
        }

        /// <summary>
        /// The contact is linked to the group by the group's resource name, not by the group
        /// object.
        /// </summary>
        private Membership BuildMembershipWithJalneLixContactGroup(ContactGroup jalneLixGroup)
        {
            return new Membership
            {
                ContactGroupMembership = new ContactGroupMembership
                {
                    ContactGroupResourceName = jalneLixGroup.ResourceName
                }
            };
        }

        private static Guid GetGoogleTokenId(AccountBase account)
        {
            // Throws InvalidCastException for any account that is not a GoogleAccount, so every
            // operation here fails for such accounts before making any API call.
            return ((GoogleAccount)account).Token.Id;
        }
    }
}
