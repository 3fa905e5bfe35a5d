/*
 * Runs a two-way sync of one user's contacts between a Google mailbox and the local database by
 * filling in the hooks of the generic GoogleSync base, with Google as the source side and the
 * local store as the destination. LoadConfig must run first, because every load, save and
 * broadcast is scoped by the user id and mailbox it stores. Headers pair a local contact id with a
 * Google id and two sync times: LastSync for the local side and LastSyncExternal for Google. The
 * add and update header hooks rewrite both times after each copy. Content moves as ContactSyncItem
 * and GoogleContactItem, company names become company records with Business relations, and local
 * changes are announced on the queue named by the messageQueueName app setting.
 */
using Google.Contacts;
using Google.GData.Client;
using Google.GData.Contacts;
using log4net;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Configuration;
using System.Linq;
using System.Web;
using PELDEBEX.ServerCluster.Client;
using PELDEBEX.ServerCluster.Common;
using PELDEBEX.ServerCluster.Database;
using PELDEBEX.ServerCluster.Entity;
using PELDEBEX.ServerCluster.Event;
using PELDEBEX.ServerCluster.Message.Delegate;
using PELDEBEX.ServerCluster.Property;
using PELDEBEX.ServerCluster.Sync;

namespace PELDEBEX.ServerCluster.Sync.Google
{
    /// <summary>
    /// The four type arguments are, in order, the Google header, the local header, the Google item
    /// and the local item, matching the parameter types of the overrides below.
    /// </summary>
    public class ContactSync : GoogleSync<
        GoogleContactHeader,
        Entity.GoogleContactHeaderLong,
        GoogleContactItem,
        ContactSyncItem
        >
    {
        [SuppressMessage("Microsoft.Security", "CA2121:StaticConstructorsShouldBePrivate")]
        static ContactSync()
        {
            // The static readonly Logger is set once for the type, named after the declaring class
            // found by reflection, and is shared by all instances.
            Logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        }
        /// <summary>
        /// Only the collaborators are stored here; the user id and mailbox stay at their defaults
        /// until LoadConfig is called.
        /// </summary>
        public ContactSync(IGoogleContactDao googleContactDao, IGoogleContactService googleContactService)
        {
            _googleContactDao = googleContactDao;
            _googleContactService = googleContactService;
        }

        #region functions

        /// <summary>
        /// Must be called before the sync starts, since the header loads, exclusion loads, inserts
        /// and broadcasts all read _userId and _emailAddress. Calling it again re-targets the same
        /// instance at another user or mailbox.
        /// </summary>
        public void LoadConfig(SyncConfig config, Guid userId, string emailAddress)
        {
            SyncConfig = config;
            _userId = userId;
            _emailAddress = emailAddress;
        }


        /// <summary>
        /// Builds a one-line log summary of a Google header; a null header yields an empty string.
        /// For example, FirstName "Ann" with a null LastName gives name='Ann ' followed by the id,
        /// mod, sync and del fields, where del is written as true or false.
        /// </summary>
        protected override string GetHeaderSrcLog(GoogleContactHeader header)
        {
            if (header == null)
                return "";
            string nameStr = string.Format("'{0} {1}'", string.IsNullOrEmpty(header.FirstName) ? "" : header.FirstName, string.IsNullOrEmpty(header.LastName) ? "" : header.LastName);
            return string.Format("[id={0},name={1},mod={2},sync={3},del={4}]", GetIdLog(header.GoogleId), nameStr, header.LastModified, header.LastSync, header.IsDeleted ? "true" : "false");
        }

        /// <summary>
        /// These four fixed labels are handed back to the base class; Google is the source side and
        /// the local store the destination.
        /// </summary>
        protected override string GetSrcName()
        {
            return "Google";
        }

        protected override string GetDestName()
        {
            return "JalneLix";
        }

        protected override string GetEntityName()
        {
            return "contact";
        }

        protected override string GetEntityNamePlural()
        {
            return "contacts";
        }

        /// <summary>
        /// Returns both header lists for the current user and mailbox. The local headers are loaded
        /// first and indexed by GoogleId, then every Google contact from the DAO is turned into a
        /// header whose LastSync comes from the matching local row. Each phase logs its failure and
        /// rethrows, so a failed load never returns a partial list.
        /// </summary>
        protected override void GetGoogleAndJalneLixHeaders(out IList<GoogleContactHeader> googleItemHeaders, out IList<Entity.GoogleContactHeaderLong> contactHeaders)
        {
            Dictionary<string, Entity.GoogleContactHeaderLong> googleContactIdMap;
            try
            {
                // The data access is disposed before the Google contacts are read, so no database
                // connection stays open during the DAO call.
                using (var dataAccess = Access.NewAccess(Schema.SCHEMA_JALNELIX))
                {
                    contactHeaders = GoogleContactHeaderOps.LoadAll(dataAccess, _userId, _emailAddress);
                }
                // Maps GoogleId to local header so that each Google contact below finds its
                // partner in one lookup instead of a scan.
                googleContactIdMap = new Dictionary<string, Entity.GoogleContactHeaderLong>();
                foreach (var contactHeader in contactHeaders)
                {
                    if (string.IsNullOrEmpty(contactHeader.GoogleId))
                        continue;
                    // When several JalneLix headers carry the same GoogleId, the first loaded one
                    // wins. Headers with no GoogleId are never matched to a Google contact.
                    if (googleContactIdMap.ContainsKey(contactHeader.GoogleId))
                        continue;
                    googleContactIdMap.Add(contactHeader.GoogleId, contactHeader);
                }
            }
            catch (Exception e)
            {
                Logger.Error("failed to LoadAllJalneLixEntity", e);
                throw;
            }

            googleItemHeaders = new List<GoogleContactHeader>();
            try
            {
                // Deleted Google contacts are kept in the list with IsDeleted copied over, so the
                // deletion is visible to the caller rather than silently dropped.
                IList<GoogleContact> allContacts = _googleContactDao.LoadAll(_emailAddress);

                foreach (GoogleContact contact in allContacts)
                {
                    // Only the header fields needed for matching and logging are copied: the id,
                    // mailbox, modification time, deleted flag, names and email addresses.
                    var headerGoogle = new GoogleContactHeader
                    {
                        Id = contact.GoogleId,
                        EmailAddress = _emailAddress,
                        LastModified = contact.Modified,
                        IsDeleted = contact.IsDeleted,
                        FirstName = contact.ContactLong.Contact.FirstName,
                        LastName = contact.ContactLong.Contact.LastName,
                        MiddleName = contact.ContactLong.Contact.MiddleName,
                        EmailAddresses = contact.ContactLong.EmailAddresses.Select(c => { return c.Address; }).ToList(),
                    };
                    Entity.GoogleContactHeaderLong headerJalneLix;
                    // A Google contact with no JalneLix header keeps the default LastSync, which
                    // marks it as never synced.
                    googleContactIdMap.TryGetValue(headerGoogle.Id, out headerJalneLix);
                    // LastSyncExternal is the Google-side sync time stored on the local row, so it
                    // becomes this Google header's LastSync. For example, a row with
                    // LastSyncExternal 09:00 against a Google contact modified at 10:00 shows a
                    // Google change after the last sync.
                    if (headerJalneLix != null)
                        headerGoogle.LastSync = headerJalneLix.LastSyncExternal;

                    googleItemHeaders.Add(headerGoogle);
                }
            }
            catch (Exception e)
            {
                Logger.Error("failed to _googleContactDao.LoadAll", e);
                throw;
            }
        }



        /// <summary>
        /// Loads both exclusion lists for the user only, not per mailbox: destination exclusions
        /// from GoogleContactSyncExclusionOps and Google exclusions from
        /// GoogleContactSyncGoogleExclusionOps. Each load uses its own data access and rethrows
        /// after logging.
        /// </summary>
        protected override void GetGoogleAndJalneLixExclusionLists(
            out IList<GoogleSyncExclusion> exclusionSrcList,
            out IList<ObjectSyncExclusion> exclusionDestList)
        {
            // This empty list is replaced by the loaded one on success; on failure the exception
            // propagates, so the empty value is never returned.
            exclusionDestList = new List<ObjectSyncExclusion>();
            try
            {
                using (var dataAccess = Access.NewAccess(Schema.SCHEMA_JALNELIX))
                {
                    exclusionDestList = GoogleContactSyncExclusionOps.LoadAll(dataAccess, _userId);
                }
            }
            catch (Exception e)
            {
                Logger.Error("failed to GoogleContactSyncExclusionOps.LoadAll", e);
                throw;
            }
            exclusionSrcList = new List<GoogleSyncExclusion>();
            try
            {
                using (var dataAccess = Access.NewAccess(Schema.SCHEMA_JALNELIX))
                {
                    exclusionSrcList = GoogleContactSyncGoogleExclusionOps.LoadAll(dataAccess, _userId);
                }
            }
            catch (Exception e)
            {
                Logger.Error("failed to GoogleContactSyncGoogleExclusionOps.LoadAll", e);
                throw;
            }
        }

        protected override GoogleContactHeader AddGoogleHeader(GoogleContactItem entitySrc, Entity.GoogleContactHeaderLong contactHeader)
        {
            // The JalneLix header is written with the JalneLix LastModified as LastSync and the new
            // Google item's LastModified as LastSyncExternal. The returned Google header treats
            // the item as just synced.
            var headerDest = InsertJalneLixHeaderToStore(contactHeader.Id, contactHeader.EmailAddress, entitySrc.Id, contactHeader.LastModified, entitySrc.LastModified);
            // The returned header carries only the id, mailbox and times; names, email addresses
            // and the deleted flag keep their defaults.
            var headerGoogle = new GoogleContactHeader()
            {
                Id = entitySrc.Id,
                EmailAddress = contactHeader.EmailAddress,
                LastModified = entitySrc.LastModified,
                LastSync = entitySrc.LastModified,
            };
            return headerGoogle;
        }
        /// <summary>
        /// Used after a Google contact was copied into the local store. The stored row gets the
        /// local contact's LastModifiedDate as LastSync and the Google header's LastModified as
        /// LastSyncExternal, so both sides read as in sync.
        /// </summary>
        protected override Entity.GoogleContactHeaderLong AddJalneLixHeader(ContactSyncItem entityDest, GoogleContactHeader googleHeader)
        {
            var headerDest = InsertJalneLixHeaderToStore(entityDest.Id, googleHeader.EmailAddress, googleHeader.Id, entityDest.ContactLong.Contact.LastModifiedDate, googleHeader.LastModified);
            return headerDest;
        }


        /// <summary>
        /// After JalneLix was pushed to Google, the JalneLix side is marked synced at its own
        /// LastModified, and the Google side at the new Google time lastModified. Both are then
        /// persisted in one header.
        /// </summary>
        protected override void UpdateGoogleHeader(GoogleContactHeader headerSrc, Entity.GoogleContactHeaderLong headerDest, DateTime lastModified)
        {
            headerSrc.LastModified = lastModified;
            headerDest.LastSync = headerDest.LastModified;
            headerSrc.LastSync = lastModified;
            // Order matters: headerSrc.LastSync is set on the line before, so LastSyncExternal
            // receives the new Google time and not the previous sync time.
            headerDest.LastSyncExternal = headerSrc.LastSync;

            // headerDest.Id is the local key, so the same row is overwritten and no second row is
            // added.
            InsertJalneLixHeaderToStore(headerDest.Id, headerSrc.EmailAddress, headerSrc.Id, headerDest.LastSync, headerDest.LastSyncExternal);
        }

        /// <summary>
        /// This mirrors UpdateGoogleHeader: JalneLix gets the new time, Google is marked synced at
        /// its own LastModified, and the GoogleId is re-attached before saving.
        /// </summary>
        protected override void UpdateJalneLixHeader(Entity.GoogleContactHeaderLong headerDest, GoogleContactHeader headerSrc, DateTime lastModified)
        {
            headerDest.LastModified = lastModified;
            headerSrc.LastSync = headerSrc.LastModified;
            headerDest.LastSync = lastModified;
            headerDest.LastSyncExternal = headerSrc.LastSync;
            headerDest.GoogleId = headerSrc.Id;
            InsertJalneLixHeaderToStore(headerDest.Id, headerSrc.EmailAddress, headerDest.GoogleId, headerDest.LastSync, headerDest.LastSyncExternal);
        }

        /// <summary>
        /// Removes the local link row for a Google contact. Only GoogleId is filled in on the
        /// header handed to GoogleContactHeaderOps.Delete, because a Google header carries no local
        /// id.
        /// </summary>
        protected override void DeleteGoogleHeader(GoogleContactHeader headerSrc)
        {
            Logger.DebugFormat("header={0}", GetHeaderSrcLog(headerSrc));

            var headerDest = new Entity.GoogleContactHeaderLong
            {
                GoogleId = headerSrc.Id,
            };
            // A failed delete is logged with the Google header summary and rethrown to the caller.
            try
            {
                using (var dataAccess = Access.NewAccess(Schema.SCHEMA_JALNELIX))
                {
                    GoogleContactHeaderOps.Delete(dataAccess, headerDest);
                }
            }
            catch (Exception e)
            {
                Logger.Error(string.Format("failed GoogleContactHeaderOps.Delete for header={0}", GetHeaderSrcLog(headerSrc)), e);
                throw;
            }
        }


        /// <summary>
        /// Unlike DeleteGoogleHeader, the full local header is passed to the delete, including its
        /// local id and mailbox.
        /// </summary>
        protected override void DeleteJalneLixHeader(Entity.GoogleContactHeaderLong headerDest)
        {
            Logger.DebugFormat("header={0}", GetHeaderDestLog(headerDest));
            try
            {
                using (var dataAccess = Access.NewAccess(Schema.SCHEMA_JALNELIX))
                {
                    GoogleContactHeaderOps.Delete(dataAccess, headerDest);
                }
            }
            catch (Exception e)
            {
                Logger.Error(string.Format("failed GoogleContactHeaderOps.Delete for header={0}", GetHeaderDestLog(headerDest)), e);
                throw;
            }
        }
        /// <summary>
        /// Writes the link row for one local contact and mailbox and returns the entity that was
        /// saved. Every header add and update above funnels through here, each call on its own data
        /// access, and the returned object is the loaded row when one exists.
        /// </summary>
        private Entity.GoogleContactHeaderLong InsertJalneLixHeaderToStore(Guid id, string emailAddress, string googleId, DateTime lastSync, DateTime lastSyncExternal)
        {
            Logger.DebugFormat("id={0},gid={1},lastSync={2},lastSyncExt={3}", GetIdLog(id), GetIdLog(googleId), lastSync, lastSyncExternal);

            using (var dataAccess = Access.NewAccess(Schema.SCHEMA_JALNELIX))
            {
                // Only the key fields are set because this object serves as the lookup probe for
                // Load; the sync fields are filled in below.
                var header = new Entity.GoogleContactHeaderLong
                {
                    UserId = _userId,
                    Id = id,
                    EmailAddress = emailAddress,
                };
                // The header is looked up by user, JalneLix id and mailbox. An existing row has its
                // Google id and sync times overwritten; otherwise a new row is built. Either way
                // SaveOrUpdate runs, so calling this twice with the same key never adds a second
                // row.
                header = GoogleContactHeaderOps.Load(dataAccess, header);
                if (header != null)
                {
                    header.GoogleId = googleId;
                    header.LastSync = lastSync;
                    header.LastSyncExternal = lastSyncExternal;
                }
                else
                {
                    header = new Entity.GoogleContactHeaderLong
                    {
                        Id = id,
                        UserId = _userId,
                        EmailAddress = emailAddress,
                        GoogleId = googleId,
                        LastSync = lastSync,
                        LastSyncExternal = lastSyncExternal
                    };
                }
                try
                {
                    GoogleContactHeaderOps.SaveOrUpdate(dataAccess, header);
                }
                catch (Exception e)
                {
                    // The error is logged and rethrown; the using block still disposes the data
                    // access on the way out.
                    Logger.Error(string.Format("failed GoogleContactHeaderOps.SaveOrUpdate for header={0}", GetHeaderDestLog(header)), e);
                    throw;
                }

                return header;
            }
        }
        /// <summary>
        /// Loads the full Google contact for one header through the DAO by mailbox and Google id
        /// and wraps it for the base class. Errors are logged with the header summary and rethrown.
        /// </summary>
        protected override GoogleContactItem LoadEntityFromGoogle(GoogleContactHeader headerGoogle)
        {
            try
            {
                var googleContact = _googleContactDao.Load(_emailAddress, headerGoogle.Id);
                var googleItem = new GoogleContactItem(googleContact);
                return googleItem;
            }
            catch (Exception e)
            {
                Logger.Error(string.Format("failed to _googleContactDao.Load for header={0}", GetHeaderSrcLog(headerGoogle)), e);
                throw;
            }
        }

        /// <summary>
        /// Each of the six confirm hooks in this class returns true, so every planned add, update
        /// and delete list is accepted as it is.
        /// </summary>
        protected override bool ConfirmAddToSrc(IList<Entity.GoogleContactHeaderLong> addToSrcList)
        {
            return true;
        }

        protected override bool ConfirmAddToDest(IList<GoogleContactHeader> addToDestList)
        {
            return true;
        }

        protected override bool ConfirmUpdateToSrc(IList<GoogleSyncHeaderPair<GoogleContactHeader, Entity.GoogleContactHeaderLong>> updateToSrcList)
        {
            return true;
        }

        protected override bool ConfirmUpdateToDest(IList<GoogleSyncHeaderPair<GoogleContactHeader, Entity.GoogleContactHeaderLong>> updateToDestList)
        {
            return true;
        }

        protected override bool ConfirmDeleteFromSrc(IList<GoogleSyncHeaderPair<GoogleContactHeader, Entity.GoogleContactHeaderLong>> deleteFromSrcList)
        {
            return true;
        }

        protected override bool ConfirmDeleteFromDest(IList<GoogleSyncHeaderPair<GoogleContactHeader, Entity.GoogleContactHeaderLong>> deleteFromDestList)
        {
            return true;
        }
        /// <summary>
        /// Copies a Google contact into the local store in one data access. Company names are
        /// resolved first, reusing a company that already has that name or inserting and
        /// broadcasting a new one. Then, if the contact is valid, it is inserted with the syncing
        /// user as owner and linked to each company by a Business relation.
        /// </summary>
        protected override ContactSyncItem AddGoogleEntityToJalneLix(GoogleContactItem entitySrc)
        {
            try
            {
                var entityDest = new ContactSyncItem();
                
                //  get target contact
                var contactGoogle = entitySrc.Item;
                // A Google contact counts as valid when it has a non-blank first or last name, or
                // at least one email address. A contact with only companies still creates or links
                // those companies, but no JalneLix contact is inserted.
                bool hasValidContact = !(string.IsNullOrWhiteSpace(contactGoogle.ContactLong.Contact.FirstName) && string.IsNullOrWhiteSpace(contactGoogle.ContactLong.Contact.LastName)) ||
                    contactGoogle.ContactLong.EmailAddresses.Count > 0;

                // A null Companies list is treated the same as an empty one.
                bool hasCompany = contactGoogle.Companies != null && contactGoogle.Companies.Count > 0;
                //first insert contact into jalnelix
                using (var dataAccess = Access.NewAccess(Schema.SCHEMA_JALNELIX))
                {
                    // Company ids are collected before the contact exists, so the relations can
                    // only be written after the insert below supplies the contact id.
                    IList<Guid> companyIds = new List<Guid>();

                    if (hasCompany)
                    {
                        IList<String> companyNames = contactGoogle.Companies;
                        foreach (String companyName in companyNames)
                        {
                            // Blank company names are skipped, as on the update path.
                            if (String.IsNullOrWhiteSpace(companyName))
                            {
                                continue;
                            }
                            // An empty Guid from the lookup is taken to mean no company of that
                            // name is owned by this user, which leads to an insert.
                            Guid companyId = Entity.CompanyOps.LoadCompanyByName(dataAccess, _userId, companyName);
                            if (companyId.Equals(Guid.Empty))
                            {
                                var companyClient = new CompanyLong
                                {
                                    Company = new Company() { CompanyName = companyName, OwnerId = _userId },
                                    OwnerEntity = new EntityBase(EntityType.User, _userId),
                                    BusinessEntities = new EntityBase[] { }
                                };

                                // The new company is owned by the syncing user and starts with no
                                // business entities; its id replaces the empty Guid so it can be
                                // linked below.
                                companyId = Client.CompanyOps.Insert(dataAccess, companyClient);

                                // for broadcast
                                SendBroadCast(companyClient);
                            }
                            companyIds.Add(companyId);
                        }
                    }

                    if (hasValidContact)
                    {
                        // add jalneLix owner
                        contactGoogle.ContactLong.OwnerEntity = new EntityBase(EntityType.User, _userId);
                        contactGoogle.ContactLong.Contact.OwnerId = _userId;

                        Guid jalneLixId = Client.ContactOps.Insert(dataAccess, contactGoogle.ContactLong);

                        // for broadcast
                        SendBroadCast(contactGoogle.ContactLong);

                        // Relations and their AddRelation broadcasts are written only here, inside
                        // the valid-contact branch. Companies created for a contact that is not
                        // inserted are left without a link.
                        foreach (var item in companyIds)
                        {
                            EntityRelationOps.Insert(dataAccess, EntityType.Company, item, EntityType.Contact, jalneLixId, EntityRelationType.Business);
                            broadcastAddingRelation(new EntityRelation(EntityType.Company, item, EntityType.Contact, jalneLixId, EntityRelationType.Business));
                        }

                        entityDest.ContactLong = contactGoogle.ContactLong;
                    }


                    //  return null if none of this exists
                    return (entityDest.ContactLong != null && entityDest.ContactLong.Contact != null && entityDest.ContactLong.Contact.Id != null && entityDest.ContactLong.Contact.Id != Guid.Empty) ? entityDest : null;

                }
            }
            catch (Exception e)
            {
                Logger.Error(string.Format("failed to ContactOps.Insert for contact.Id={0}", GetIdLog(entitySrc.Id)), e);
                throw;
            }
        }

        #region broadcasting

        //broadcast the contact sync info
        private void SendBroadCast(ContactLong client)
        {
            //broadcast
            var owner = CreateContactOwner(client);
            var clientRecord = new ContactClientRecord(owner, ContactMessageType.Create, Guid.Empty);
            string requestId = string.Format("ContactSync");
            var messageArgs = new MessageEventArgs(MessageType.Contact, clientRecord)
            {
                ToUserIds = new List<Guid>() { _userId }
            };

            ProcessMessage.SendMessage(ConfigurationManager.AppSettings["messageQueueName"], requestId, messageArgs);
            Logger.DebugFormat("Broadcast contact id = {0} by user {1}", client.Contact.Id, _userId);
        }

        /// <summary>
        /// The company counterpart of the method above: it sends a Create message built from a
        /// CompanyOwner snapshot, again only to the syncing user.
        /// </summary>
        private void SendBroadCast(CompanyLong client)
        {
            //broadcast
            var owner = CreateCompanyOwner(client);
            var clientRecord = new CompanyClientRecord(owner, CompanyMessageType.Create, Guid.Empty);
            string requestId = string.Format("ContactSync");
            var messageArgs = new MessageEventArgs(MessageType.Company, clientRecord)
            {
                ToUserIds = new List<Guid>() { _userId }
            };
            ProcessMessage.SendMessage(ConfigurationManager.AppSettings["messageQueueName"], requestId, messageArgs);
            Logger.DebugFormat("Broadcast company id = {0} by user {1}", client.Company.Id, _userId);
        }

        /// <summary>
        /// Sends an AddRelation company message with no owner record, only the relation itself, and
        /// only to the syncing user.
        /// </summary>
        private void broadcastAddingRelation(EntityRelation entityRelation)
        {
            string requestId = string.Format("ContactSync");
            var companyMessage = new CompanyClientRecord(null, CompanyMessageType.AddRelation, entityRelation);
            var messageArgs = new MessageEventArgs(MessageType.Company, companyMessage)
            {
                ToUserIds = new List<Guid>() { _userId }
            };
            ProcessMessage.SendMessage(ConfigurationManager.AppSettings["messageQueueName"], requestId, messageArgs);
        }

        
        #endregion

        /// <summary>
        /// Creates a Google contact from a local item. Its names come from the ContactLong and its
        /// companies from CompanyNames, and it is saved through the live service. The saved contact
        /// is converted back, stamped with this mailbox and stored through the DAO, so a later DAO
        /// load sees it without another fetch from Google.
        /// </summary>
        protected override GoogleContactItem AddJalneLixEntityToGoogle(ContactSyncItem entityDest)
        {
            try
            {
                var googleContact = new GoogleContact
                {
                    ContactLong = entityDest.ContactLong,
                    Companies = entityDest.CompanyNames
                };
                // The new Google contact joins the "My Contacts" group and the JalneLix group when
                // those groups can be loaded. A missing group is simply not added.
                global::Google.Contacts.Contact contact = GoogleContactSyncUtils.GoogleContactToContact(googleContact);
                // The group is loaded again for every contact added.
                var myContactsGroup = _googleContactService.LoadMyContactsGroup();

                if (myContactsGroup != null)
                {
                    var contactGroupMembership = new GroupMembership
                    {
                        HRef = myContactsGroup.Id
                    };
                    contact.GroupMembership.Add(contactGroupMembership);
                }

                var appInfoGroup = _googleContactService.LoadJalneLixGroup();

                if (appInfoGroup != null)
                {
                    var groupMemberShip = new GroupMembership
                    {
                        HRef = appInfoGroup.Id
                    };
                    contact.GroupMembership.Add(groupMemberShip);
                }

                // Save returns the stored contact; the value returned, not the local copy, is
                // converted on the next line.
                contact = _googleContactService.Save(contact);
                var contactNew = GoogleContactSyncUtils.ContactToGoogleContact(contact,  null);
                // The mailbox is set after conversion so that the DAO row is filed under the
                // account being synced.
                contactNew.EmailAddress = _emailAddress;

                _googleContactDao.SaveOrUpdate(contactNew);

                return (contact != null && contact.Id != null) ? new GoogleContactItem(contactNew) : null;
            }
            catch (Exception e)
            {
                Logger.Error(string.Format("failed to _googleContactService.Save or GoogleContactSyncUtils.ContactToGoogleContact for contact.Id={0}", GetIdLog(entityDest.Id)), e);
                throw;
            }
        }

        /// <summary>
        /// Deletes the local contact for a header unless that header is already marked deleted, in
        /// which case nothing is done. A failure is logged with the header summary and rethrown.
        /// </summary>
        protected override void DeleteEntityFromJalneLix(Entity.GoogleContactHeaderLong contactHeader, GoogleContactHeader googleHeader)
        {
            if (!contactHeader.IsDeleted)
            {
                try
                {
                    using (Access dataAccess = Access.NewAccess(Schema.SCHEMA_JALNELIX))
                    {
                        Client.ContactOps.Delete(dataAccess, contactHeader.Id);
                    }
                }
                catch (Exception e)
                {
                    Logger.Error(string.Format("failed ContactOps.Delete for header={0}", GetHeaderDestLog(contactHeader)), e);
                    throw;
                }
            }
        }

        /// <summary>
        /// Pushes a local item onto the live Google contact found by the header's GoogleId and
        /// returns Google's new update time. That time becomes the lastModified passed to
        /// UpdateGoogleHeader.
        /// </summary>
        protected override DateTime UpdateJalneLixEntityToGoogle(ContactSyncItem entityDest, GoogleContactHeader headerGoogle)
        {
            try
            {
                var googleContact = new GoogleContact
                {
                    ContactLong = entityDest.ContactLong,
                    Companies = entityDest.CompanyNames
                };
                // The live Google contact is loaded first and JalneLix values are merged into it,
                // so Google fields the merge does not touch are kept.
                global::Google.Contacts.Contact contact = _googleContactService.Load(headerGoogle.GoogleId);

                contact = GoogleContactSyncUtils.UpdateGoogleContact(googleContact, contact);
                contact = _googleContactService.Update(contact);
                // Converted to UTC and cut to whole seconds on the next line. For example,
                // 10:15:30.457 becomes 10:15:30.000, so the value compares equal with times stored
                // at lower precision.
                DateTime lastModified = contact.Updated.ToUniversalTime();

                //and microseconds do crazy things when the precision isn't consistent
                return lastModified - TimeSpan.FromMilliseconds(lastModified.Millisecond);
            }
            catch (Exception e)
            {
                Logger.Error(string.Format("failed to _googleContactService.Update for googleContact.Id={0}", GetIdLog(entityDest.Id)), e);
                throw;
            }
        }

        /// <summary>
        /// Writes a Google item over its local contact and returns the local time to record as
        /// synced. Company names are resolved as on the add path. If the contact is valid, it is
        /// merged and updated, copied to linked contacts, announced, and its Business relations are
        /// made to match the Google company list.
        /// </summary>
        protected override DateTime UpdateGoogleEntityToJalneLix(GoogleContactItem entitySrc, Entity.GoogleContactHeaderLong destHeader)
        {
            try
            {
                using (var dataAccess = Access.NewAccess(Schema.SCHEMA_JALNELIX))
                {
                    //Read the contact
                    var contactJalneLix = Client.ContactOps.Read(dataAccess, destHeader.Id);
                    // This original time is returned unchanged when the Google contact is not
                    // valid. In that case the contact itself is not written, though missing
                    // companies may still have been inserted above.
                    var lastModified = contactJalneLix.Contact.LastModifiedDate;

                    //  get target contact
                    var contactGoogle = entitySrc.Item;
                    bool hasValidContact = !(string.IsNullOrWhiteSpace(contactGoogle.ContactLong.Contact.FirstName) && string.IsNullOrWhiteSpace(contactGoogle.ContactLong.Contact.LastName)) ||
                        contactGoogle.ContactLong.EmailAddresses.Count > 0;

                    bool hasCompany = contactGoogle.Companies != null && contactGoogle.Companies.Count > 0;
                    IList<Guid> googleCompanyIds = new List<Guid>();
                    if (hasCompany)
                    {
                        IList<String> companyNames = contactGoogle.Companies;
                        foreach (String companyName in companyNames)
                        {
                            if (String.IsNullOrWhiteSpace(companyName))
                            {
                                continue;
                            }
                            Guid companyId = Entity.CompanyOps.LoadCompanyByName(dataAccess, _userId, companyName);
                            if (companyId.Equals(Guid.Empty))
                            {
                                var companyClient = new CompanyLong
                                {
                                    Company = new Company() { CompanyName = companyName, OwnerId = _userId },
                                    OwnerEntity = new EntityBase(EntityType.User, _userId),
                                    BusinessEntities = new EntityBase[] { }
                                };

                                companyId = Client.CompanyOps.Insert(dataAccess, companyClient);

                                // for broadcast
                                SendBroadCast(companyClient);
                            }
                            googleCompanyIds.Add(companyId);
                        }
                    }
                    //if contact exists update

                    if (hasValidContact)
                    {
                        //Update the contact
                        contactGoogle.ContactLong.OwnerEntity = new EntityBase(EntityType.User, _userId);
                        contactGoogle.ContactLong.Contact.OwnerId = _userId;

                        var jalneLixId = destHeader.Id;

                        // Update contact
                        var updatedContactJalneLix = GoogleContactSyncUtils.UpdateJalneLixContact(contactGoogle, contactJalneLix);
                        Client.ContactOps.Update(dataAccess, updatedContactJalneLix);

                        var contact = Entity.ContactOps.ContactFromContactId(dataAccess, contactJalneLix.Contact.Id);

                        // A non-empty ContactSystemId links this contact with others; each linked
                        // contact except this one receives a copy of the changes.
                        if (contact.ContactSystemId != null && !contact.ContactSystemId.Equals(Guid.Empty))
                        {
                            //try to sync to other contacts belonging to the same contact
                            var contactIds = EntityRelationOps.LoadAllIds(dataAccess,
                                Common.EntityType.Contact, contact.ContactSystemId, Common.EntityType.Contact, EntityRelationType.ContactLink);

                            foreach (var id in contactIds)
                            {
                                if (id == contactJalneLix.Contact.Id) continue;
                                _updateContactBetweenContactSystem(dataAccess, id, contactJalneLix);
                            }
                        }

                        //The contact changed in the server, will tell all the related users that it has been updated
                        _BroadCastRelatedUsersToFetchData(dataAccess, updatedContactJalneLix);
                        var  existingIds = Entity.CompanyOps.LoadAllRelatedCompanyIds(dataAccess, _userId, jalneLixId);
                        var removedCompanyIds = existingIds.Except(googleCompanyIds);
                        // remove deleted ones
                        foreach (Guid companyId in removedCompanyIds)
                        {
                            EntityRelationOps.Delete(dataAccess, EntityType.Company, companyId, EntityType.Contact, contactJalneLix.Contact.Id, EntityRelationType.Business);
                            broadcastDeletingRelation(dataAccess, new EntityRelation(EntityType.Company, companyId, EntityType.Contact, contactJalneLix.Contact.Id, EntityRelationType.Business));
                        }

                        // Every Google company is inserted again, including ones already related.
                        foreach (Guid item in googleCompanyIds)
                        {
                            EntityRelationOps.Insert(dataAccess, EntityType.Company, item, EntityType.Contact, jalneLixId, EntityRelationType.Business);
                            broadcastAddingRelation(new EntityRelation(EntityType.Company, item, EntityType.Contact, contactJalneLix.Contact.Id, EntityRelationType.Business));
                        }

                        // The local update time is returned only after the contact was written, so
                        // it reflects that write.
                        lastModified = updatedContactJalneLix.Contact.LastModifiedDate;                        
                    }
                    return lastModified;
                }
            }
            catch (Exception e)
            {
                Logger.Error(string.Format("failed to Client.ContactOps.Read and Client.ContactOps.Update for jalneLix.Id={0}", GetIdLog(entitySrc.Id)), e);
                throw;
            }
        }

        #region broadcasting
        /// <summary>
        /// Tells everyone who can see a changed unlinked contact to refetch it, and records a
        /// Modify event log for the change. Recipients are the related users, then the shared
        /// users, then the syncing user, with duplicates dropped. For example, related {U1,U2},
        /// shared {U2,U3} and syncing user U1 give {U1,U2,U3}.
        /// </summary>
        private void _BroadCastRelatedUsersToFetchData(Database.Access dataAccess, ContactLong contactJalneLix)
        {
            var ownerEntity = Entity.ContactOps.ContactFromContactId(dataAccess, contactJalneLix.Contact.Id);
            // Users are only notified, and the event log only written, when the contact has no
            // ContactSystemId. Linked contacts notify their owners one by one in
            // _updateContactBetweenContactSystem instead.
            if (ownerEntity.ContactSystemId == Guid.Empty)
            {
                var contactClient = new ContactClientRecord(ownerEntity, ContactMessageType.Update);

                string requestId = string.Format("ContactSync");

                // now find all the users who's contacts are associated with this contact
                var userIds = Entity.ContactOps.GetRelatedUserId(dataAccess, ownerEntity.ContactId);

                // now add the shared users too
                var sharedUserIds = contactJalneLix.SharedToUsers;

                   /*use dictionary to make sure no duplicate users
                 * 
                 * 
                 * */

                var shareUserList = new List<Guid>();
                // The dictionary works as a set, so each user id is kept once whichever list it
                // came from.
                var userIdDictionary = userIds.ToDictionary(id => id);
                foreach (Guid userId in sharedUserIds)
                {
                    if (!userIdDictionary.ContainsKey(userId))
                    {
                        userIdDictionary.Add(userId, userId);
                    }
                }

                if (!userIdDictionary.ContainsKey(_userId))
                    userIdDictionary.Add(_userId, _userId);

                shareUserList.AddRange(userIdDictionary.Keys);

                var messageArgs = new MessageEventArgs(MessageType.Contact, contactClient)
                {
                    ToUserIds = shareUserList
                };

                ProcessMessage.SendMessage(ConfigurationManager.AppSettings["messageQueueName"], requestId, messageArgs);
                // The second value logged is the number of shared users, not a user id.
                Logger.DebugFormat("Broadcast contact id = {0} by user {1}", contactJalneLix.Contact.Id, contactJalneLix.SharedToUsers.Count);

                // The event text starts with the syncing user's first and last name, read in the
                // same data access.
                var user = Entity.UserOps.UserFromUserId(dataAccess, _userId, false);
                var userName = user.FirstName + " " + user.LastName;

                var eventLog = new PELDEBEX.ServerCluster.Event.EventLog.EventLog(PELDEBEX.ServerCluster.Event.EventLog.EventLogType.Modify, "" /* abbr */, _userId, new String[]{ userName,
                                "changed", string.Format("the {0} information", EntityType.Contact), contactJalneLix.Contact.ToString()});

                // The event log is stored before it is broadcast, and it goes to the same
                // recipient list as the contact update.
                PELDEBEX.ServerCluster.Database.StandardOps<PELDEBEX.ServerCluster.Event.EventLog.EventLog>.Insert(dataAccess, eventLog);

                var eventLogMessage = new ClientRecord<PELDEBEX.ServerCluster.Event.EventLog.EventLog, PELDEBEX.ServerCluster.Client.EventLogMessageType>(eventLog, PELDEBEX.ServerCluster.Client.EventLogMessageType.Create, _userId);

                var eventMessageArgs = new MessageEventArgs(Event.MessageType.EventLogPoCo, eventLogMessage)
                {
                    ToUserIds = shareUserList
                };

                string requestEventId = string.Format("EventLog:Type={0},subType={1}", Event.MessageType.EventLogPoCo, PELDEBEX.ServerCluster.Client.EventLogMessageType.Create);
                ProcessMessage.SendMessage(ConfigurationManager.AppSettings["messageQueueName"], requestEventId, eventMessageArgs);
                Logger.DebugFormat("Broadcast Event Type = {0}, Event Subtype = {1}", Event.MessageType.EventLogPoCo, PELDEBEX.ServerCluster.Client.EventLogMessageType.Create);
            }

        }
        #endregion
        #region syncing

        /// <summary>
        /// Announces a deleted company–contact relation only to users who can see both sides. The
        /// contact's shared users plus its owner form the candidate set, which is narrowed to the
        /// company's shared users plus the company owner. For example, contact owner O shared with
        /// {S1}, and company owner O shared with {S1,S2}, gives {S1,O}.
        /// </summary>
        private void broadcastDeletingRelation(Database.Access dataAccess, EntityRelation entityRelation)
        {
            Guid companyId = entityRelation.LeftId;
            Guid contactId = entityRelation.RightId;
            //Read the contact
            var contact = Client.ContactOps.Read(dataAccess, contactId);
            var company = Client.CompanyOps.Read(dataAccess, companyId);

            var targetedUserIdMap = contact.SharedToUsers.ToDictionary(id => id);
            targetedUserIdMap.Add(contact.Contact.OwnerId, contact.Contact.OwnerId);

            var sharedTargetedUserIdMap = company.SharedToUsers.Where(targetedUserIdMap.ContainsKey).ToDictionary(id => id);
            if (targetedUserIdMap.ContainsKey(company.Company.OwnerId))
                sharedTargetedUserIdMap.Add(company.Company.OwnerId, company.Company.OwnerId);

            // No message is sent when no user sees both the contact and the company.
            if (sharedTargetedUserIdMap.Keys.Count > 0)
            {
                string requestId = string.Format("CompanySync");
                var companyMessage = new CompanyClientRecord(null, CompanyMessageType.DeleteRelation, entityRelation);
                var messageArgs = new MessageEventArgs(MessageType.Company, companyMessage)
                {
                    ToUserIds = new List<Guid>(sharedTargetedUserIdMap.Keys)
                };
                
                ProcessMessage.SendMessage(ConfigurationManager.AppSettings["messageQueueName"], requestId, messageArgs);
                Logger.DebugFormat("Broadcast Delete Entity Relation Message for {0}", companyId);
            }
        }        
        /// <summary>
        /// Copies the source contact's names, prefix, job title, comment, IM handles, phone
        /// numbers, post addresses and non-null extension values onto one linked contact. It then
        /// saves that contact and notifies only its owner. Email addresses and company relations of
        /// the linked contact are left as they are.
        /// </summary>
        private void _updateContactBetweenContactSystem(Database.Access dataAccess, Guid otherContactId, ContactLong sourceContact)
        {
            //the other id
            var otherContact = Client.ContactOps.Read(dataAccess, otherContactId);
            otherContact.Contact.FirstName = sourceContact.Contact.FirstName;
            otherContact.Contact.MiddleName = sourceContact.Contact.MiddleName;
            otherContact.Contact.LastName = sourceContact.Contact.LastName;
            otherContact.Contact.Prefix = sourceContact.Contact.Prefix;
            otherContact.Contact.JobTitle = sourceContact.Contact.JobTitle;
            otherContact.Contact.Comment = sourceContact.Contact.Comment;
            // The linked contact gets an empty IM account bound to its own id first, so the copy
            // below has a target.
            if (otherContact.IMAccount == null)
            {
                otherContact.IMAccount = new PELDEBEX.ServerCluster.IM.IMAccount();
                otherContact.IMAccount.EntityId = otherContact.Contact.Id;
                otherContact.IMAccount.EntityType = EntityType.Contact;
            }
            // A source contact without an IM account has no IM values to copy, so the linked
            // contact keeps its own, as with the extension values below.
            if (sourceContact.IMAccount != null)
            {
                otherContact.IMAccount.Facebook = sourceContact.IMAccount.Facebook;
                otherContact.IMAccount.GooglePlus = sourceContact.IMAccount.GooglePlus;
                otherContact.IMAccount.LinkedIn = sourceContact.IMAccount.LinkedIn;
                otherContact.IMAccount.Skype = sourceContact.IMAccount.Skype;
                otherContact.IMAccount.Twitter = sourceContact.IMAccount.Twitter;
            }

            // Phone numbers are rebuilt as new objects from their field values and replace the
            // whole list, so numbers the source lacks disappear from the linked contact.
            var phones = new List<PhoneNumber>();
            foreach (var phone in sourceContact.PhoneNumbers)
            {
                var phn = new PhoneNumber(phone.CountryCode, phone.AreaCode, phone.Number, phone.Extension, phone.Label, phone.IsDefault);
                phones.Add(phn);
            }

            otherContact.PhoneNumbers = phones;

            // Post addresses are replaced wholesale in the same way as phone numbers.
            var posts = new List<PostAddress>();
            foreach (var post in sourceContact.PostAddresses)
            {
                var pos = new PostAddress(post.Country, post.Province, post.City, post.Street, post.PostalCode, post.Label, post.IsDefault, post.Additional);
                posts.Add(pos);
            }
            otherContact.PostAddresses = posts;

            // Only extension values named by the source's ContactMetas and not null are copied;
            // other extension values on the linked contact stay.
            if (sourceContact.Extension != null)
            {
                foreach (PELDEBEX.ServerCluster.MetaData.ContactMeta contactMeta in sourceContact.ContactMetas)
                {
                    if (sourceContact.Extension.Extensions[contactMeta.Name] != null)
                    {
                        otherContact.Extension.Extensions[contactMeta.Name] = sourceContact.Extension.Extensions[contactMeta.Name];
                    }
                }
            }

            // Update contact
            Client.ContactOps.Update(dataAccess, otherContact);
            //broadcast update to the owner
            var targetIds = new List<Guid>() { otherContact.Contact.OwnerId };
            // The record for the message is read back after the update, so the owner receives the
            // saved state.
            var ownerEntity = Entity.ContactOps.ContactFromContactId(dataAccess, otherContactId);
            var contactClient = new ContactClientRecord(ownerEntity, ContactMessageType.Update);

            string requestId = string.Format("ContactSync");
            var messageArgs = new MessageEventArgs(MessageType.Contact, contactClient)
            {
                ToUserIds = targetIds
            };

            ProcessMessage.SendMessage(ConfigurationManager.AppSettings["messageQueueName"], requestId, messageArgs);
        }

        #endregion
        /// <summary>
        /// Deletes the live Google contact by the GoogleId stored on the local header; the Google
        /// header is used only in the error log.
        /// </summary>
        protected override void DeleteEntityFromGoogle(GoogleContactHeader headerSrc, Entity.GoogleContactHeaderLong headerDest)
        {
            try
            {
                _googleContactService.Delete(headerDest.GoogleId);
            }
            catch (Exception e)
            {
                Logger.Error(string.Format("failed _googleContactService.Delete with header={0}", GetHeaderSrcLog(headerSrc)), e);
                throw;
            }
        }

        /// <summary>
        /// Reads a local contact and the names of the companies related to it for this user, so the
        /// Google side can receive them as Companies. A failure is logged with the header summary
        /// and rethrown.
        /// </summary>
        protected override ContactSyncItem LoadEntityFromJalneLix(Entity.GoogleContactHeaderLong headerJalneLix)
        {
            try
            {
                using (var dataAccess = Access.NewAccess(Schema.SCHEMA_JALNELIX))
                {
                    var contactJalneLix = Client.ContactOps.Read(dataAccess, headerJalneLix.Id);
                    IList<Guid> companyIds = Entity.CompanyOps.LoadAllRelatedCompanyIds(dataAccess, _userId, headerJalneLix.Id);
                    IList<string> companyNames = new List<String>();
                    foreach (Guid singleCompanyId in companyIds)
                    {
                        // One company lookup runs per related id, and names are added in the order
                        // the ids were loaded.
                        CompanyOwner infoCompany = Entity.CompanyOps.CompanyFromCompanyId(dataAccess, singleCompanyId);
                        companyNames.Add(infoCompany.CompanyName);
                    }

                    var entityJalneLix = new ContactSyncItem
                    {
                        ContactLong = contactJalneLix,
                        Id = headerJalneLix.Id,
                        CompanyNames = companyNames
                    };
                    return entityJalneLix;
                }
            }
            catch (Exception e)
            {
                Logger.Error(string.Format("failed Client.ContactOps.Read with header={0}", GetHeaderDestLog(headerJalneLix)), e);
                throw;
            }
        }

        /// <summary>
        /// A fixed value of 3 is returned to the base class.
        /// </summary>
        protected override int GetAverageHeaderKeys()
        {
            return 3;
        }

        /// <summary>
        /// Flattens a ContactLong into the ContactOwner record used in broadcasts. The first
        /// default email is taken because of the break. Post addresses have no break, so when two
        /// are marked default, the last one's fields are copied. IM handles are copied only when an
        /// IM account exists.
        /// </summary>
        private ContactOwner CreateContactOwner(PELDEBEX.ServerCluster.Client.ContactLong dataClient)
        {
            var contact = new ContactOwner(dataClient.Contact);

            foreach (var email in dataClient.EmailAddresses)
            {
                if (email.IsDefault)
                {
                    contact.EmailAddress = email.Address;
                    break;
                }
            }
            foreach (var post in dataClient.PostAddresses)
            {
                if (post.IsDefault)
                {
                    contact.Label = post.Label;
                    contact.FullAddress = post.FullAddress;
                    contact.Additional = post.Additional;
                    contact.Street = post.Street;
                    contact.City = post.City;
                    contact.Province = post.Province;
                    contact.Country = post.Country;
                    contact.PostalCode = post.PostalCode;
                    contact.IsDefault = post.IsDefault;
                    contact.PostAddressId = post.Id;
                }
            }

            if (dataClient.IMAccount != null)
            {
                contact.Skype = dataClient.IMAccount.Skype;
                contact.Twitter = dataClient.IMAccount.Twitter;
                contact.Facebook = dataClient.IMAccount.Facebook;
                contact.LinkedIn = dataClient.IMAccount.LinkedIn;
                contact.GooglePlus = dataClient.IMAccount.GooglePlus;
            }
            return contact;
        }

        /// <summary>
        /// Same flattening for companies: first default email, last default post address, and IM
        /// handles only when present.
        /// </summary>
        private CompanyOwner CreateCompanyOwner(CompanyLong dataClient)
        {
            var company = new CompanyOwner(dataClient.Company);
            foreach (var email in dataClient.EmailAddresses)
            {
                if (email.IsDefault)
                {
                    company.EmailAddress = email.Address;
                    break;
                }
            }

            foreach (var post in dataClient.PostAddresses)
            {
                if (post.IsDefault)
                {
                    company.Label = post.Label;
                    company.FullAddress = post.FullAddress;
                    company.Additional = post.Additional;
                    company.Street = post.Street;
                    company.City = post.City;
                    company.Province = post.Province;
                    company.Country = post.Country;
                    company.PostalCode = post.PostalCode;
                    company.IsDefault = post.IsDefault;
                    company.PostAddressId = post.Id;
                }
            }

            if (dataClient.IMAccount != null)
            {
                company.Skype = dataClient.IMAccount.Skype;
                company.Twitter = dataClient.IMAccount.Twitter;
                company.Facebook = dataClient.IMAccount.Facebook;
                company.LinkedIn = dataClient.IMAccount.LinkedIn;
                company.GooglePlus = dataClient.IMAccount.GooglePlus;
            }

            return company;
        }
        #region private member

        /// <summary>
        /// Set once by the static constructor and shared by every instance.
        /// </summary>
        private readonly static log4net.ILog Logger;
        private readonly IGoogleContactDao _googleContactDao;
        private readonly IGoogleContactService _googleContactService;
        /// <summary>
        /// _userId and _emailAddress are set by LoadConfig and scope every query, insert and
        /// message this class makes.
        /// </summary>
        private Guid _userId;
        private String _emailAddress;

        #endregion

        #endregion
    }
}
