/*
 * Wraps the Google People API for one account's contacts and contact groups: reading, creating,
 * updating and deleting contacts, paging through all contacts with a sync token, listing groups,
 * finding or creating one named user group, and fetching or replacing a contact's photo. Each
 * public method opens its own People service for the given token id through the inherited
 * CreatePeopleServiceService and disposes it before returning, so no API client state is shared
 * between calls. Only the static PersonFields mask and the injected HTTP client factory persist
 * across calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Google.Apis.PeopleService.v1;
using Google.Apis.PeopleService.v1.Data;
using PELDEBEX.Utils.Common;

namespace PELDEBEX.ServerCluster.Sync.Google
{
    public class GoogleContactApiService : GoogleApiService, IGoogleContactApiService
    {
        /// <summary>
        /// Used only by GetPhoto, which downloads the photo URL directly rather than through the
        /// People service.
        /// </summary>
        private readonly IHttpClientFactory httpClientFactory;

        /// <summary>
        /// Field mask for Get, and is never modified. Get therefore returns fuller Person objects
        /// than the headers from LoadAllHeaders.
        /// </summary>
        private static readonly IList<string> PersonFields = new List<string>
        {
            ContactsApiFields.List.metadata,
            ContactsApiFields.List.addresses,
            ContactsApiFields.List.biographies,
            ContactsApiFields.List.names,
            ContactsApiFields.List.emailAddresses,
            ContactsApiFields.List.organizations,
            ContactsApiFields.List.memberships,
            ContactsApiFields.List.nicknames,
            ContactsApiFields.List.photos,
            ContactsApiFields.List.phoneNumberValues,
            ContactsApiFields.List.urls,
            ContactsApiFields.List.birthdays
        };

        public GoogleContactApiService(IGoogleAccountTokenProviderFactory googleAccountTokenProviderFactory,
            IHttpClientFactory httpClientFactory, IGoogleAuthInfoService googleAuthInfoService) :
            base(googleAccountTokenProviderFactory, googleAuthInfoService)
        {
            this.httpClientFactory = httpClientFactory;
        }

        public async Task<Person> Get(Guid googleTokenId, string personId)
        {
            using (var peopleListService = await CreatePeopleServiceService(googleTokenId))
            {
                // The request asks only for the fields in PersonFields, so any other person field
                // is left unset on the result.
                var request = peopleListService.People.Get(personId);
                request.RequestMaskIncludeField = PersonFields;

                return await request.ExecuteAsync();
            }
        }

        public async Task<Person> Save(Guid googleTokenId, Person person)
        {
            using (var peopleListService = await CreatePeopleServiceService(googleTokenId))
            {
                return await peopleListService.People.CreateContact(person).ExecuteAsync();
            }
        }

        public async Task<Person> Update(Guid googleTokenId, Person person)
        {
            using (var peopleListService = await CreatePeopleServiceService(googleTokenId))
            {
                // The contact is addressed by its own ResourceName, so the Person passed in must
                // already carry the resource name returned when it was read or created.
                var request = peopleListService.People.UpdateContact(person, person.ResourceName);
                // Only the fields named in ContactsApiUpdateFields are written.
                request.UpdatePersonFields = ContactsApiUpdateFields;

                return await request.ExecuteAsync();
            }
        }

        public async Task Delete(Guid googleTokenId, string personId)
        {
            using (var peopleListService = await CreatePeopleServiceService(googleTokenId))
            {
                await peopleListService.People
                    .DeleteContact(personId)
                    .ExecuteAsync();
            }
        }

        public async Task<SyncApiResult<Person>> LoadAllHeaders(Guid googleTokenId, string syncToken)
        {
            // Only the metadata, names, email addresses and phone numbers are requested here, so
            // these headers are lighter than the Person objects returned by Get.
            var fields = new List<string>
            {
                ContactsApiFields.List.metadata,
                ContactsApiFields.List.names,
                ContactsApiFields.List.emailAddresses,
                ContactsApiFields.List.phoneNumberValues
            };

            var contactList = new List<Person>();
            string pageToken = null;

            ListConnectionsResponse connectionsResponse = null;
            using (var peopleListService = await CreatePeopleServiceService(googleTokenId))
            {
                do
                {
                    var listRequest = peopleListService.People.Connections.List(ContactsApiFields.@default);
                    // Pages hold up to 500 contacts. For example, 1,200 contacts come back in
                    // three requests of 500, 500 and 200, joined in order.
                    listRequest.PageSize = 500;
                    // The same syncToken is sent with every page, so all pages belong to one
                    // listing. Only the last page's NextSyncToken is kept, which a caller can pass
                    // in next time.
                    listRequest.RequestSyncToken = true;
                    listRequest.RequestMaskIncludeField = fields;
                    listRequest.SyncToken = syncToken;
                    listRequest.PageToken = pageToken;

                    connectionsResponse = await listRequest.ExecuteAsync();
                    // Each page is added as it arrives, so a failure on a later page discards the
                    // pages already read and no new sync token is returned; a response with no
                    // changes carries no Connections list.
                    contactList.AddRange(connectionsResponse.Connections ?? new List<Person>());
                    // Feeding the returned page token back into the next request advances the
                    // loop. The loop stops on the first response with no NextPageToken.
                    pageToken = connectionsResponse.NextPageToken;
                }
                while (connectionsResponse.NextPageToken != null);
            }

            return new SyncApiResult<Person>(contactList, connectionsResponse.NextSyncToken);
        }

        public async Task<IList<ContactGroup>> LoadAllGroups(Guid googleTokenId)
        {
            var contactGroups = new List<ContactGroup>();
            string pageToken = null;

            using (var peopleListService = await CreatePeopleServiceService(googleTokenId))
            {
                ListContactGroupsResponse groupsResponse;
                do
                {
                    var groupListRequest = peopleListService.ContactGroups.List();
                    groupListRequest.PageSize = 500;
                    groupListRequest.PageToken = pageToken;
                    // Only name and groupType are requested, which are the two fields
                    // GetOrCreateJalneLixGroup matches on.
                    groupListRequest.GroupFields = new List<string> { ContactsApiFields.ContactGroup.name, ContactsApiFields.ContactGroup.groupType };

                    groupsResponse = await groupListRequest.ExecuteAsync();
                    // Groups are collected in the order the pages arrive. Pages follow the same
                    // 500-per-request scheme as the contact listing.
                    contactGroups.AddRange(groupsResponse.ContactGroups);
                    pageToken = groupsResponse.NextPageToken;
                }
                while (groupsResponse.NextPageToken != null);
            }

            return contactGroups;
        }

        public async Task<ContactGroup> GetOrCreateJalneLixGroup(Guid googleTokenId)
        {
            // A group matches only if it is a user contact group and has the expected name,
            // compared with EqualsInvariant. This means a group of another type with the same name
            // is not reused.
            var jalneLixGroup = (await LoadAllGroups(googleTokenId))
                .FirstOrDefault(e => e.GroupType.EqualsInvariant(ContactGroupType.USER_CONTACT_GROUP)
                                     && e.Name.EqualsInvariant(ContactGroupName.JALNELIX_GROUP));

            if (jalneLixGroup != null)
                return jalneLixGroup;

            // The new group carries only its name. The value returned is the group from the API's
            // create response, not this local object.
            jalneLixGroup = new ContactGroup
            {
                Name = ContactGroupName.JALNELIX_GROUP
            };

            using (var peopleListService = await CreatePeopleServiceService(googleTokenId))
            {
                var request = new CreateContactGroupRequest { ContactGroup = jalneLixGroup };

                return await peopleListService.ContactGroups.Create(request).ExecuteAsync();
            }
        }

        public async Task<byte[]> GetPhoto(Guid googleTokenId, Person person)
        {
            // Picks the first photo that is marked primary and is not flagged as a default
            // placeholder. A null Default__ counts as not default.
            var photoUrl = person.Photos?.FirstOrDefault(e => e.Default__ != true && e.Metadata.Primary == true)?.Url;
            // Returns an empty array rather than null when the person has no photos or no
            // qualifying photo, so callers can test Length.
            if (photoUrl == null)
                return Array.Empty<byte>();

            using (var httpClient = httpClientFactory.CreateClient())
            {
                // The raw image bytes are read straight from the photo URL.
                return await httpClient.GetByteArrayAsync(photoUrl);
            }
        }

        public async Task UpdatePhoto(Guid googleTokenId, string personId, byte[] photoBytes)
        {
            // The API takes the image as base64 text. For example, a 3-byte array becomes 4
            // characters, and 10 bytes become 16 characters with padding.
            var photoBase64 = System.Convert.ToBase64String(photoBytes, 0, photoBytes.Length);

            var request = new UpdateContactPhotoRequest
            {
                PhotoBytes = photoBase64
            };

            // The service is opened only after encoding succeeds. A null photoBytes therefore
            // fails before any API request is sent.
            using (var peopleListService = await CreatePeopleServiceService(googleTokenId))
            {
                await peopleListService.People.UpdateContactPhoto(request, personId).ExecuteAsync();
            }
        }

        public async Task DeletePhoto(Guid googleTokenId, string personId)
        {
            using (var peopleListService = await CreatePeopleServiceService(googleTokenId))
            {
                // Removes the contact's photo rather than the contact itself, which is what Delete
                // does.
                await peopleListService.People.DeleteContactPhoto(personId).ExecuteAsync();
            }
        }
    }
}
