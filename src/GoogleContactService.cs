using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Google.Contacts;
using Google.GData.Client;
using Google.GData.Contacts;
using PELDEBEX.Library.CommonLibrary;
using PELDEBEX.ServerCluster.Server.Config;


namespace PELDEBEX.ServerCluster.Sync.Google {
	/// <summary>
	/// Provides services for saving and loading Google contacts and contact groups
	/// </summary>
	public class GoogleContactService : IGoogleContactService {
		private readonly ContactsRequest _contactsRequest;

		/// <summary>
		/// Creates a new instance
		/// </summary>
		public GoogleContactService(ILocalAppSettingsDao localAppSettingsDao, string accessToken, string refreshToken) {
			OAuth2Parameters parameters = new OAuth2Parameters {
				ClientId = localAppSettingsDao.GoogleSyncClientId,
				ClientSecret = localAppSettingsDao.GoogleSyncClientSecret,
				AccessToken = accessToken,
				RefreshToken = refreshToken
			};

			var factory = new GOAuth2RequestFactory("", "JalneLix", parameters);
			var requestSettings = new RequestSettings("JalneLix", parameters);
			_contactsRequest = new ContactsRequest(requestSettings);
			_contactsRequest.Service.RequestFactory = factory;
		}


		/// <summary>
		/// Loads a single entry with the specified id
		/// </summary>
		public Contact Load(string id) {
			// The id must be an absolute entry URI; a bare identifier makes the Uri constructor
			// throw.
			Uri uri = new Uri(id);
			Contact contact = _contactsRequest.Retrieve<Contact>(uri);
			return contact;
		}


		/// <summary>
		/// 用Google的格式来保存一个联系人
		/// </summary>
		public Contact Save(Contact contact) {
			// New contacts always go into the feed of the authenticated user.
			Uri uri = new Uri(ContactsQuery.CreateContactsUri("default"));
			return _contactsRequest.Insert(uri, contact);
		}


		/// <summary>
		/// 用Google的格式来更新一个联系人
		/// </summary>
		public Contact Update(Contact contact) {
			return _contactsRequest.Update(contact);
		}


		/// <summary>
		/// 删除一个Google格式的联系人
		/// </summary>
		public void Delete(string id) {
			Uri uri = new Uri(id);
			// The contact is fetched again before deletion so the delete uses the entry as
			// currently held by the server.
			var retrievedContact = _contactsRequest.Retrieve<Contact>(uri);
			_contactsRequest.Delete<Contact>(retrievedContact);
		}


		/// <summary>
		/// Loads all entries. If startTime != DateTime.MinValue and Deleted is true, then it's set the last time the sync application ran.
		/// It returns all entries changed after startTime. To synchronize contacts and contact groups do the following:
		/// A) On the first sync or if a client chooses to do a full resync: Retrieve all contacts and groups, including deleted groups
		/// using the query.ShowDeleted = true query parameter. Record the last update time for every item. It's easiest to record this for
		/// the full feed and use it every time instead of for every item. (This is because the server only returns the last time of the item,
		/// not the last time of a change, and because only updated_min, not updated_max, is sent.)
		///
		/// B) For subsequent syncs: Set the updated_min value of the query object to the time of the last sync. Retrieve all contact
		/// and group entities and set the query.ShowDeleted = true query parameter. For all items retrieved from the feed for which
		/// the updated time is greater than the last sync time, put them in a "changed" folder for later processing.
		/// If you need to, also remember the self link of the item. For all other items, put them in a "deleted" folder for later processing.
		///
		/// C) When ready to apply changes: Retrieve all contacts from your database. Retrieve the deleted groups from the Google Contacts
		/// and the groups from your database. Delete items from the database that are in the deleted folder and also items that
		/// represent deleted groups (according to the fetch from Google). Go through all the items in your changed folder. Try to find corresponding items
		/// in the database, by checking the Google-ID field of the entities in your database. If the item is present in your database and the
		/// updated time of the Google Entry is greater than the updated tiem stored in the database, update your entity. If not, create
		/// a new entry. Store the new Google IDs in your database.
		/// </summary>
		public IList<Contact> LoadAll(DateTime startTime) {
			// MinValue is passed through unchanged because converting it to local time could shift
			// it outside the representable range.
			DateTime time = startTime == DateTime.MinValue ?
				DateTime.MinValue :
				startTime.ToLocalTime();

			ContactsQuery query = new ContactsQuery(ContactsQuery.CreateContactsUri("default")) {
				NumberToRetrieve = 50,
				StartDate = time,
				ShowDeleted = startTime != DateTime.MinValue
			};

			Feed<Contact> feed = _contactsRequest.Get<Contact>(query);
			// Paging is switched on so that every page of 50 is fetched, not only the first.
			feed.AutoPaging = true;
			// Enumerating the entries may issue more requests, so network failures can surface
			// here and not at the Get call.
			return feed.Entries.ToList();
		}


		/// <summary>
		/// Gets the photo as an array of bytes
		/// </summary>
		public byte[] GetPhoto(Contact contact) {
			if (contact.PhotoUri != null) {
				// With a PhotoUri present, a failing query throws here and does not fall through
				// to the empty result.
				using (var photoStream = _contactsRequest.Service.Query(contact.PhotoUri)) {
					// The photo is copied in 4096-byte chunks until Read returns zero; a
					// 10000-byte photo takes three reads of 4096, 4096 and 1808 bytes.
					var buffer = new byte[4096];
					using (var memStream = new MemoryStream()) {
						while (true) {
							var read = photoStream.Read(buffer, 0, buffer.Length);
							if (read <= 0) {
								return memStream.ToArray();
							}

							memStream.Write(buffer, 0, read);
						}
					}
				}
			}

			// A contact without a photo yields an empty array, never null.
			return new byte[0];
		}


		/// <summary>
		/// Updates a contact's photo
		/// </summary>
		public void UpdatePhoto(Contact contact, byte[] photoBytes) {
			using (var stream = new MemoryStream(photoBytes)) {
				// Every upload is labelled image/jpg whatever format the bytes are in.
				_contactsRequest.SetPhoto(contact, stream, "image/jpg");
			}
		}


		/// <summary>
		/// Deletes a contact's photo
		/// </summary>
		public void DeletePhoto(Contact contact) {
			// Passing the photo's ETag makes the delete conditional on the photo version the
			// caller last loaded.
			_contactsRequest.Delete(contact.PhotoUri, contact.PhotoEtag);
		}


		/// <summary>
		/// Checks to see if a Google contact can be successfully loaded (to see if the credentials have expired)
		/// </summary>
		public Email.Capture.TestResult TestGoogleSync() {
			Email.Capture.TestResult result = new Email.Capture.TestResult();
			try {
				ContactsQuery query = new ContactsQuery(ContactsQuery.CreateContactsUri("default")) { NumberToRetrieve = 1 };
				var feed = _contactsRequest.Get<Contact>(query);
				// Paging is switched off so that at most one entry is fetched, which keeps the
				// credential check to a single request.
				feed.AutoPaging = false;
				var items = feed.Entries.ToList();
				result.Successful = true;
				return result;

			}
			catch (Exception ex) {
				result.Message = ex.Message;
				result.Successful = false;
				return result;
			}
		}


		#region Groups


		/// <summary>
		/// Loads all groups from Google
		/// </summary>
		public IList<Group> LoadAllGroups() {
			Feed<Group> groupfeed = _contactsRequest.GetGroups();
			List<Group> groups = groupfeed.Entries.ToList();
			return groups;
		}

		/// <summary>
		/// Loads the Google group named 'JalneLix'
		/// </summary>
		public Group LoadJalneLixGroup() {
			IList<Group> groupfeed = LoadAllGroups();
			// The title match ignores case, and the first match wins if several groups share the
			// name.
			Group group = groupfeed.FirstOrDefault(e => StringUtils.EqualsIgnoreCase(e.Title, "JalneLix"));
			if (group != null)
				return group;

			// otherwise need to create it
			group = new Group();
			group.Title = "JalneLix";

            Uri uriGroupsFeed = new Uri(GroupsQuery.CreateGroupsUri("default"));
			Group newGroup = _contactsRequest.Insert(uriGroupsFeed, group);
			return newGroup;
		}

		/// <summary>
		/// 获取'My Contacts'群组
		/// </summary>
		public Group LoadMyContactsGroup() {
			IList<Group> groupfeed = LoadAllGroups();
			// Both the system-group marker and the English title must match; null is returned when
			// no group meets both.
			Group group = groupfeed.FirstOrDefault(e => e.SystemGroup == "Contacts" && StringUtils.EqualsIgnoreCase(e.Title, "My Contacts"));
			return group;
		}


		#endregion
	}
}
