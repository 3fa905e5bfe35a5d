/*
 * Maps calendar entries between a Google sync and the JalneLix calendar service. Get loads an
 * entry and, when it has a stored body file, turns that MHT file into HTML or plain text in
 * BodyText. Save and Update do the reverse: they resolve a recurring Google event to its JalneLix
 * recurrence, build contact relations from the organizer or participants, upload BodyText as an
 * MHT file and persist the entry. Delete removes the entry and, for a recurrence pattern, drops
 * the sync state of its exception occurrences. All methods share one calendar service, one
 * sync-state service and one file transfer client.
 */
namespace PELDEBEX.ServerCluster.Sync.Google
{
    using Utils.Common;
    using Utils.Json;
    using Utils.Mail;
    using Utils.Web;
    using Calendar;
    using Database;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;
    using BinaryFile.Delegate;
    using Object;
    using Property;
    using Relation;
    using Import;
    using Integration;
    using Module;
    using HtmlAgilityPack;

    /// <summary>
    /// Entries are keyed by Guid; headers carry the id, timestamp, removal flag and UID that
    /// GetEntityHeader builds.
    /// </summary>
    public class GoogleCalendarSyncJalneLixEntityService : DefaultSyncJalneLixEntityService<Guid,
        JalneLixCalendarHeader, JalneLixCalendar>, IGoogleCalendarSyncJalneLixEntityService
    {
        private readonly ICalendarSyncService calendarSyncService;
        private readonly IGoogleCalendarSyncEntityStateService googleCalendarSyncEntityStateService;
        private readonly ILocalFileTransferClient fileTransferClient;

        public GoogleCalendarSyncJalneLixEntityService(ICalendarSyncService calendarSyncService,
            IGoogleCalendarSyncEntityStateService googleCalendarSyncEntityStateService, IFileTransferServer fileTransferServer)
        {
            this.calendarSyncService = calendarSyncService;
            this.googleCalendarSyncEntityStateService = googleCalendarSyncEntityStateService;
            // The file client is created here from the injected server, so every call on this
            // instance shares it.
            this.fileTransferClient = new FileTransferClient(fileTransferServer, "");
        }

        public override async Task<JalneLixCalendar> Get(AccountBase account, Guid id)
        {
            // The entry's body is not inline; it lives in a separate binary file referenced by
            // BodyBinaryFileId.
            CalendarLong calendarLong = await this.calendarSyncService.Get(id);

            // Guid.Empty means no body file, and BodyText is then returned as the service gave it.
            if (calendarLong.Calendar.BodyBinaryFileId != Guid.Empty)
            {
                string mhtFile = this.fileTransferClient.GetFile(calendarLong.Calendar.BodyBinaryFileId);
                // Path.Combine with an empty second part returns the first unchanged, so this is
                // just the current working directory.
                string resourceBasePath = Path.Combine(Environment.CurrentDirectory, "");
                string htmlBodyFromMhtFile = MhtUtils.GetHtmlBodyFromMhtFile(mhtFile, resourceBasePath);

                var htmlDoc = new HtmlDocument();
                htmlDoc.LoadHtml(htmlBodyFromMhtFile);

                var bodyNode = htmlDoc.DocumentNode.Descendants("body").FirstOrDefault();

                // A body made of one <p>Hola</p> yields the plain text "Hola"; <p>a</p><p>b</p>
                // keeps the inner HTML; HTML without a body element is used whole. Whitespace text
                // nodes count as children, so "<body>\n<p>x</p></body>" keeps its HTML.
                var body = bodyNode == null ? htmlBodyFromMhtFile :
                    bodyNode.ChildNodes.Count == 1 && bodyNode.FirstChild.Name.EqualsInvariant("p") ? bodyNode.FirstChild.InnerText : bodyNode.InnerHtml;

                calendarLong.BodyText = body;
            }
            
            return new JalneLixCalendar { CalendarLong = calendarLong };
        }

        public override async Task<JalneLixCalendar> Save(AccountBase account, JalneLixCalendar entity)
        {
            // The cast throws InvalidCastException for any account that is not a GoogleAccount.
            GoogleAccount googleAccount = (GoogleAccount) account;
            CalendarLong calendarLong = entity.CalendarLong;
            global::PELDEBEX.ServerCluster.Calendar.Calendar calendar = calendarLong.Calendar;
            GoogleEventId googleRecurringEventId = entity.GoogleRecurringEventId;

            if (googleRecurringEventId != null) // es una recurrencia
            {
                // Sync state maps the series' Google id to a JalneLix appointment id under this
                // account's e-mail address; Guid.Empty means the series was never synced, so the
                // sync stops instead of saving an orphan occurrence.
                Guid appointmentId = this.googleCalendarSyncEntityStateService.GetJalneLixAppointmentId(googleAccount.EmailAddress, googleRecurringEventId);

                if(appointmentId == Guid.Empty)
                    throw new ApplicationException("No se ha encontrado en JalneLix la tarea recurrente con el GoogleGlobalId: " + googleRecurringEventId.ToJson() + "." +
                        " Probablemente no se ha sincronizado correctamente con JalneLix." +
                        " Se interrumpe la sincronización hasta que se pueda sincronizar correctamente con JalneLix.");

                // A second lookup turns the appointment into the recurrence id that links this
                // occurrence to its series; Guid.Empty again aborts.
                var recurrenceId = await this.calendarSyncService.GetRecurrenceId(appointmentId);

                if (recurrenceId == Guid.Empty)
                    throw new ApplicationException("No se ha encontrado en JalneLix la tarea recurrente con el GoogleGlobalId: " + googleRecurringEventId.ToJson() + "." +
                        " Probablemente no se ha sincronizado correctamente con JalneLix." +
                        " Se interrumpe la sincronización hasta que se pueda sincronizar correctamente con JalneLix.");

                calendar.RecurrenceId = recurrenceId;
            }

            // Save replaces any incoming relations with the computed ones, whereas Update appends.
            calendarLong.ItemRelations = GetItemRelations(googleAccount, calendarLong);

            var bodyText = calendarLong.BodyText;

            // A blank or whitespace body uploads nothing and leaves BodyBinaryFileId as it came
            // in.
            if (!string.IsNullOrWhiteSpace(bodyText))
            {
                string resourceBasePath = Path.Combine(Environment.CurrentDirectory, "");

                var bodyAsFile = MhtUtils.ConvertHtmlBodyToMhtFile(bodyText, resourceBasePath);
                // The upload is tagged with EntityType.Task and the SFS upload type.
                var transferFileInfo = new TransferFileInfo(bodyAsFile, null, new Entity() { EntityType = EntityType.Task }, BinaryFileUploadType.SFS);
                var bodyBinaryFileId = this.fileTransferClient.UploadFile(transferFileInfo);
                calendar.BodyBinaryFileId = bodyBinaryFileId;
            }
            

            // The returned entity wraps what the service persisted, not the object passed in.
            return new JalneLixCalendar { CalendarLong = await this.calendarSyncService.Save(calendarLong) };
        }

        /// <summary>
        /// Unlike Save, Update also clears RecurrenceId and BodyBinaryFileId when the incoming data
        /// no longer has them, so a stored value is reset instead of kept.
        /// </summary>
        public override async Task<JalneLixCalendar> Update(AccountBase account, JalneLixCalendar entity)
        {
            GoogleAccount googleAccount = (GoogleAccount)account;
            CalendarLong calendarLong = entity.CalendarLong;
            global::PELDEBEX.ServerCluster.Calendar.Calendar calendar = calendarLong.Calendar;
            GoogleEventId googleRecurringEventId = entity.GoogleRecurringEventId;

            if (googleRecurringEventId != null) // es una recurrencia
            {
                Guid appointmentId = this.googleCalendarSyncEntityStateService.GetJalneLixAppointmentId(googleAccount.EmailAddress, googleRecurringEventId);

                if(appointmentId == Guid.Empty)
                    throw new ApplicationException("No se ha encontrado en JalneLix la tarea recurrente con el GoogleGlobalId: " + googleRecurringEventId.ToJson() + "." +
                        " Probablemente no se ha sincronizado correctamente con JalneLix." +
                        " Se interrumpe la sincronización hasta que se pueda sincronizar correctamente con JalneLix.");

                var recurrenceId = await this.calendarSyncService.GetRecurrenceId(appointmentId);

                if (recurrenceId == Guid.Empty)
                    throw new ApplicationException("No se ha encontrado en JalneLix la tarea recurrente con el GoogleGlobalId: " + googleRecurringEventId.ToJson() + "." +
                        " Probablemente no se ha sincronizado correctamente con JalneLix." +
                        " Se interrumpe la sincronización hasta que se pueda sincronizar correctamente con JalneLix.");

                calendar.RecurrenceId = recurrenceId;
            }
            else
            {
                calendar.RecurrenceId = Guid.Empty;
            }

            // Existing relations on the entity are kept and the computed ones added after them;
            // ItemRelations must not be null here or AddRange throws.
            calendarLong.ItemRelations.AddRange(GetItemRelations(googleAccount, calendarLong));

            var bodyText = calendarLong.BodyText;

            if (!string.IsNullOrWhiteSpace(bodyText))
            {
                // Here the MHT conversion gets an empty resource base path, while Save passes the
                // current directory.
                var bodyAsFile = MhtUtils.ConvertHtmlBodyToMhtFile(bodyText, "");
                var transferFileInfo = new TransferFileInfo(bodyAsFile, null, new Entity() { EntityType = EntityType.Task }, BinaryFileUploadType.SFS);
                var bodyBinaryFileId = this.fileTransferClient.UploadFile(transferFileInfo);
                calendar.BodyBinaryFileId = bodyBinaryFileId;
            }
            else
            {
                // An emptied body drops the reference to the previous body file.
                calendar.BodyBinaryFileId = Guid.Empty;
            }

            return new JalneLixCalendar { CalendarLong = await this.calendarSyncService.Update(calendarLong) };
        }

        public override async Task Delete(AccountBase account, Guid id)
        {
            GoogleAccount googleAccount = (GoogleAccount) account;

            // The entry is read before deletion because its recurrence type and id are needed
            // afterwards.
            CalendarLong calendarLong = await this.calendarSyncService.Get(id);

            await this.calendarSyncService.Delete(id);

            // The null-conditional chain skips the cleanup when the entry or its calendar came
            // back null.
            if (calendarLong?.Calendar?.RecurrenceType == RecurrenceType.Pattern)
            {
                // Only a pattern entry has exception occurrences; they are looked up by its
                // RecurrenceId after the entry itself is deleted.
                var recurrenceExceptionIds = await this.calendarSyncService.GetRecurrenceExceptionIds(calendarLong.Calendar.RecurrenceId);

                // Exception occurrences are removed from sync state by their JalneLix ids, under
                // the account's e-mail address.
                this.googleCalendarSyncEntityStateService.DeleteByJalneLixIds(googleAccount.EmailAddress, recurrenceExceptionIds);
            }
        }

        public override Guid GetId(JalneLixCalendar entity)
        {
            // The calendar id doubles as the sync key.
            return entity.CalendarLong.Calendar.Id;
        }

        public override JalneLixCalendarHeader GetEntityHeader(AccountBase account, JalneLixCalendar entity, bool isDeleteOperation)
        {
            // The timestamp comes from CalendarLong, not the inner Calendar, and IsRemoved just
            // mirrors the flag.
            return new JalneLixCalendarHeader()
            {
                Id = entity.CalendarLong.Calendar.Id,
                Timestamp = entity.CalendarLong.Timestamp,
                IsRemoved = isDeleteOperation,
                UId = entity.CalendarLong.Calendar.UID
            };
        }

        /// <summary>
        /// Collects the account's own and shared entities for each address; the set removes
        /// repeats, as equality of Entity defines them, across addresses and across both lookups.
        /// </summary>
        private IEnumerable<Entity> GetContacts(Guid accountId, IEnumerable<string> emailAddresses)
        {
            ISet<Entity> entities = new HashSet<Entity>();

            // One database access serves every address; the set is fully filled before the access
            // is disposed.
            using (Database.Access dbAccess = Database.Access.NewAccess(WebUtils.ResourceBasePath))
            {
                foreach (string emailAddress in emailAddresses)
                {
                    var loadAllEntitiesByEmailAddress = EmailAddressOps.LoadAllEntitiesByEmailAddress(dbAccess, accountId, emailAddress);

                    entities.AddRange(loadAllEntitiesByEmailAddress);
                    
                    var loadAllSharedEntitiesByEmailAddress = EmailAddressOps.LoadAllSharedEntitiesByEmailAddress(dbAccess, accountId, emailAddress);

                    entities.AddRange(loadAllSharedEntitiesByEmailAddress);
                }
                return entities;
            }
        }

        private IEnumerable<Entity> GetContact(Guid accountId, string emailAddress)
        {
            // Wraps the single address in a one-element list so it shares the lookup path.
            return GetContacts(accountId, new List<string> { emailAddress });
        }

        /// <summary>
        /// Only User calendars get relations; any other type, or a blank organizer that is not the
        /// account itself, yields an empty list.
        /// </summary>
        private IList<ItemRelation> GetItemRelations(GoogleAccount googleAccount, CalendarLong calendarLong)
        {
            // Contacts are looked up under the account owner's id, not the e-mail address.
            Guid accountId = googleAccount.OwnerId;
            global::PELDEBEX.ServerCluster.Calendar.Calendar calendar = calendarLong.Calendar;

            IList<ItemRelation> itemRelations = new List<ItemRelation>();

            if (calendar.CalendarType == CalendarType.User)
            {
                var ownerAddress = calendar.Organizer;

                // With account a@x: organizer a@x and participants b@y, c@z give a TO relation for
                // each entity found for b or c; organizer d@w gives a FROM relation for each
                // entity found for d.
                if (ownerAddress.EqualsInvariant(googleAccount.EmailAddress))
                {
                    //Cuando el organizador del evento es el propietario de la cuenta
                    //FS-989:Enviado a otros
                    if (calendar.Participants != null)
                    {
                        // Participant e-mails are read lazily and enumerated once inside
                        // GetContacts.
                        var participants = calendar.Participants.Select(p => p.Email);

                        foreach (Entity entity in GetContacts(accountId, participants))
                        {
                            ItemRelation relation = new ItemRelation()
                            {
                                RightType = ItemType.CALENDARITEM,
                                LeftType = entity.EntityType,
                                LeftId = entity.Id,
                                Direction = ItemDirection.TO
                            };

                            itemRelations.Add(relation);
                        }
                    }
                }
                else if (!string.IsNullOrWhiteSpace(ownerAddress))
                {
                    foreach (Entity entity in GetContact(accountId, ownerAddress))
                    {
                        ItemRelation relation = new ItemRelation()
                        {
                            RightType = ItemType.CALENDARITEM,
                            LeftType = entity.EntityType,
                            LeftId = entity.Id,
                            Direction = ItemDirection.FROM
                        };

                        itemRelations.Add(relation);
                    }
                }
            }

            // The list is new on every call, so callers may change it freely.
            return itemRelations;
        }
    }
}
