/*
 * Synchronizes calendar items between Google Calendar and the JalneLix calendar database, filling
 * in the Google-specific steps of the generic GoogleSync pass. The Google side is read from stored
 * copies through m_googleCalendarDao and written live through m_googleCalendarService. The
 * JalneLix side is read and written through CalendarOps. Each linked pair is tracked by a header
 * row holding the Google event id, the Google calendar id and two sync times, and every header
 * write goes through the private AddJalneLixHeader upsert. LoadConfig must run before a pass
 * because it sets the user, the address and the folders that the queries use. Appointment bodies
 * are stored as MHT files through the transfer client, and each JalneLix-side change is announced
 * as a message to the owner and the owner's subscribers.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Google.Apis.Calendar.v3.Data;
using log4net;
using PELDEBEX.ServerCluster.BinaryFile.Delegate;
using PELDEBEX.ServerCluster.Calendar;
using PELDEBEX.ServerCluster.Common;
using PELDEBEX.ServerCluster.Database;
using PELDEBEX.ServerCluster.Email.Capture;
using PELDEBEX.ServerCluster.Event;
using PELDEBEX.Library.Chilkat;
using PELDEBEX.Library.CommonLibrary;
using PELDEBEX.ServerCluster.Message.Delegate;
using PELDEBEX.ServerCluster.Sync.Google.Properties;
using System.Web;
using System.Configuration;

namespace PELDEBEX.ServerCluster.Sync.Google
{
	using Event = global::Google.Apis.Calendar.v3.Data.Event;

	/// <summary>
	/// Generic arguments, in order: the Google header type, the JalneLix header type, the Google
	/// entity type and the JalneLix entity type.
	/// </summary>
	public class CalendarSync : GoogleSync<GoogleCalendarHeader, GoogleCalendarHeaderLong, GoogleCalendarItem, CalendarSyncItem>
	{
		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Fetches body files to local paths and uploads new ones. It is bound to the localhost
		/// transfer endpoint in the constructor.
		/// </summary>
		private readonly ILocalFileTransferClient m_transferClient;

		private readonly IGoogleCalendarDao m_googleCalendarDao;
		private readonly IGoogleCalendarService m_googleCalendarService;
		
		/// <summary>
		/// Time zone id passed to every conversion of a JalneLix appointment into a Google event.
		/// </summary>
		private readonly string m_calendarTimeZoneId;
		/// <summary>
		/// Reminders used when an event is created in Google. Updates instead take the reminders of
		/// the matching folder.
		/// </summary>
		private readonly IList<EventReminder> m_defaultReminders;
		/// <summary>
		/// Calendar that receives every event created in Google by this class.
		/// </summary>
		private readonly string m_defaultCalendarId;

		/// <summary>
		/// Google calendars taken part in this sync. Each folder's EntryId is compared with a
		/// header's GoogleCalendarId. The list stays null until LoadConfig sets it.
		/// </summary>
		private IList<Folder> m_folders;
		public IList<Folder> Folders
		{
			get { return m_folders; }
			private set { m_folders = value; }
		}
		/// <summary>
		/// Set by LoadConfig. They scope every database query and Google DAO call to one user and
		/// one account.
		/// </summary>
		private Guid m_userId;
		private string m_emailAddress;
		private readonly bool m_appointmentsPrivateByDefault;
		/// <summary>
		/// Pause taken after Google service calls, on both the success and the failure path.
		/// </summary>
		private readonly TimeSpan m_sanityInterval;

		public CalendarSync(
			IGoogleCalendarDao googleCalendarDao,
			IGoogleCalendarService googleCalendarService,
			IFileTransferServer fileTransferServer,
			string defaultCalendarId,
			string calendarTimeZoneId,
			IList<EventReminder> defaultReminders,
			bool appointmentsPrivateByDefault)
		{
			m_sanityInterval = TimeSpan.FromSeconds(1);

			m_googleCalendarDao = googleCalendarDao;
			m_googleCalendarService = googleCalendarService;

			m_calendarTimeZoneId = calendarTimeZoneId;
			m_defaultReminders = defaultReminders;
			m_appointmentsPrivateByDefault = appointmentsPrivateByDefault;
			m_defaultCalendarId = defaultCalendarId;

			m_transferClient = new FileTransferClient(
				fileTransferServer, PELDEBEX.ServerCluster.BinaryFile.Delegate.TransferClient.localhost);
		}

		/// <summary>
		/// Replaces the per-user state, so one instance can be reused for another user by calling
		/// this again before the next pass.
		/// </summary>
		public void LoadConfig(SyncConfig config, Guid userId, string emailAddress, IList<Folder> folders)
		{
			SyncConfig = config;
			m_userId = userId;
			m_emailAddress = emailAddress;
			Folders = folders;
		}

		/// <summary>
		/// Builds the log text for a Google header. A null header gives an empty string, so log
		/// calls need no null check.
		/// </summary>
		protected override string GetHeaderSrcLog(GoogleCalendarHeader header)
		{
			if (header == null) return "";
			return string.Format("GID={0}, Subject=\"{1}\", GoogleId=\"{2}\", LM(D)={3}, LM(S)={4}, {5}",
				GetIdLog(header.Id), header.Subject, GetIdLog(header.GoogleId),
				header.LastModified, header.LastSync,
				header.IsDeleted ? "IsDeleted=true" : "IsDeleted=false");
		}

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
			return "Calendar Item";
		}

		protected override string GetEntityNamePlural()
		{
			return "Calendar Items";
		}

		/// <summary>
		/// Only items belonging to one of the configured folders may be deleted on the JalneLix
		/// side.
		/// </summary>
		protected override bool AllowDeleteDest(GoogleCalendarHeaderLong entityDest)
		{
			// With an empty folder list Any returns false, so no JalneLix item is deleted.
			return
				Folders.Any(folder => entityDest.GoogleCalendarId == folder.EntryId);
		}

		/// <summary>
		/// The JalneLix headers are loaded first and indexed by GoogleId. Each stored Google event
		/// is then turned into a header, and its LastSync is taken from the matching JalneLix
		/// header's LastSyncExternal.
		/// </summary>
		protected override void GetGoogleAndJalneLixHeaders(out IList<GoogleCalendarHeader> googleItemHeaders,
			out IList<GoogleCalendarHeaderLong> calendarHeaders)
		{
			Dictionary<string, GoogleCalendarHeaderLong> calendarHeaderDict;
			try
			{
				using (Access access = Access.NewAccess(Constants.ServerDatabase))
				{
					calendarHeaders = GoogleCalendarHeaderOps.LoadAll(access, m_userId, m_emailAddress);
				}
				calendarHeaderDict =
					new Dictionary<string, GoogleCalendarHeaderLong>();
				foreach (GoogleCalendarHeaderLong header in calendarHeaders)
				{
					// Headers not yet linked to a Google event cannot be looked up by Google id,
					// so they stay out of the index.
					if (String.IsNullOrEmpty(header.GoogleId))
					{
						continue;
					}
					// On a duplicate GoogleId the first header loaded wins. For example, two rows
					// with GoogleId "x" leave only the first one in the index.
					if (calendarHeaderDict.ContainsKey(header.GoogleId))
					{
						continue;
					}
					calendarHeaderDict.Add(header.GoogleId, header);
				}
			}
			catch (Exception ex)
			{
				Log.Error("GetHeaders: An unexpected error occured", ex);
				// Errors are logged and rethrown, so a failed load stops the pass instead of
				// syncing against a partial list.
				throw;
			}
			googleItemHeaders = new List<GoogleCalendarHeader>();
			try
			{
				// The Google list comes from stored copies through the DAO, not from a live call
				// to Google.
				IList<GoogleCalendar> googleItems = m_googleCalendarDao.LoadAll(m_emailAddress);
				foreach (GoogleCalendar item in googleItems)
				{
					var header = new GoogleCalendarHeader
								 {
								 	Id = item.GoogleId,
								 	GoogleCalendarId = item.GoogleCalendarId,
									EmailAddress = m_emailAddress,
								 	LastModified = item.Modified,
									IsDeleted = item.IsDeleted,
									GlobalAppointmentId = item.CalendarLong.Calendar.UID,
								 	Subject = item.CalendarLong.Calendar.Subject,
								 	StartDate = item.CalendarLong.Calendar.StartTime,
								 };
					GoogleCalendarHeaderLong foundJalneLixHeader;
					// A Google item with no JalneLix header keeps LastSync at its default, which
					// marks it as never synced.
					calendarHeaderDict.TryGetValue(header.Id, out foundJalneLixHeader);
					if (foundJalneLixHeader != null)
						header.LastSync = foundJalneLixHeader.LastSyncExternal;
					googleItemHeaders.Add(header);
				}
			}
			catch (Exception ex)
			{
				Log.Error("GetCalendarItemHeaders: An unexpected error occured", ex);
				throw;
			}
		}

		protected override void GetGoogleAndJalneLixExclusionLists(out IList<GoogleSyncExclusion> exclusionSrcList,
			out IList<ObjectSyncExclusion> exclusionDestList)
		{
			// Two exclusion lists are loaded for the user, one per side, each in its own
			// connection. A failure in either one is logged and rethrown.
			exclusionDestList = new List<ObjectSyncExclusion>();
			try
			{
				using (Access access = Access.NewAccess(Constants.ServerDatabase))
				{
					exclusionDestList = GoogleCalendarSyncExclusionOps.LoadAll(access, m_userId);
				}
			}
			catch (Exception ex)
			{
				Log.Error("GetCalendarItemJalneLixExclusionList: An unexpected error occured", ex);
				throw;
			}
			exclusionSrcList = new List<GoogleSyncExclusion>();
			try
			{
				using (Access access = Access.NewAccess(Constants.ServerDatabase))
				{
					exclusionSrcList = GoogleCalendarSyncGoogleExclusionOps.LoadAll(access, m_userId);
				}
			}
			catch (Exception ex)
			{
				Log.Error("GetCalendarItemGoogleExclusionList: An unexpected error occured", ex);
				throw;
			}
		}

		/// <summary>
		/// Runs after a JalneLix item has been copied to Google. It links the pair in the database
		/// and returns a Google header whose LastModified equals LastSync, so the new event counts
		/// as in sync.
		/// </summary>
		protected override GoogleCalendarHeader AddGoogleHeader(GoogleCalendarItem entitySrc,
			GoogleCalendarHeaderLong calendarHeader)
		{
			// The JalneLix LastModified goes in as LastSync, and the Google LastModified goes in
			// as LastSyncExternal.
			AddJalneLixHeader(calendarHeader.Id, calendarHeader.EmailAddress, entitySrc.Item.GoogleCalendarId,
				entitySrc.Id, calendarHeader.LastModified, entitySrc.LastModified);
			var header = new GoogleCalendarHeader
			             	{
			             		Id = entitySrc.Id,
			             		EmailAddress = calendarHeader.EmailAddress,
			             		LastModified = entitySrc.LastModified,
			             		LastSync = entitySrc.LastModified,
			             	};
			return header;
		}

		/// <summary>
		/// Runs after a Google event has been copied into JalneLix. It records the link using the
		/// newest ModifiedOn of the new appointment.
		/// </summary>
		protected override GoogleCalendarHeaderLong AddJalneLixHeader(CalendarSyncItem entityDest,
			GoogleCalendarHeader googleHeader)
		{
			DateTime lastSync = entityDest.CalendarLong.Calendar.ModifiedOn;
			// The JalneLix last-sync time is the newest ModifiedOn of the appointment and its
			// recurrence exceptions. A change to one exception therefore moves the header forward.
			// Example: master 09:00, exception 09:05 gives 09:05.
			if (entityDest.CalendarLong.Recurrence != null &&
				entityDest.CalendarLong.Recurrence.RecurrenceExceptions != null &&
				entityDest.CalendarLong.Recurrence.RecurrenceExceptions.Count > 0)
			{
				DateTime exceptionModifiedOn = entityDest.CalendarLong.Recurrence.RecurrenceExceptions.Max(
						(re => re.CalendarLong.Calendar.ModifiedOn));
				if (exceptionModifiedOn > lastSync)
					lastSync = exceptionModifiedOn;
			}
			GoogleCalendarHeaderLong header = AddJalneLixHeader(
				entityDest.Id, googleHeader.EmailAddress, googleHeader.GoogleCalendarId, googleHeader.Id, lastSync, googleHeader.LastModified);
			return header;
		}
		
		protected override void UpdateGoogleHeader(GoogleCalendarHeader headerSrc,
			GoogleCalendarHeaderLong headerDest, DateTime lastModified)
		{
			// Both sides end up with the same sync marks: the Google side takes the new time, and
			// the JalneLix side keeps its own LastModified as LastSync. This lets the next pass see
			// the pair as unchanged.
			headerSrc.LastModified = lastModified;
			headerDest.LastSync = headerDest.LastModified;
			headerSrc.LastSync = lastModified;
			headerDest.LastSyncExternal = headerSrc.LastSync;
			AddJalneLixHeader(headerDest.Id, headerSrc.EmailAddress, headerSrc.GoogleCalendarId,
				headerSrc.Id, headerDest.LastSync, headerDest.LastSyncExternal);
		}

		protected override void UpdateJalneLixHeader(GoogleCalendarHeaderLong headerDest,
			GoogleCalendarHeader headerSrc, DateTime lastModified)
		{
			// This mirrors UpdateGoogleHeader in the other direction. It also re-links the JalneLix
			// header to the Google event and calendar ids in case they changed.
			headerDest.LastModified = lastModified;
			headerSrc.LastSync = headerSrc.LastModified;
			headerDest.LastSync = lastModified;
			headerDest.LastSyncExternal = headerSrc.LastSync;
			headerDest.GoogleId = headerSrc.Id;
			headerDest.GoogleCalendarId = headerSrc.GoogleCalendarId;

			AddJalneLixHeader(headerDest.Id, headerSrc.EmailAddress, headerSrc.GoogleCalendarId,
				headerDest.GoogleId, headerDest.LastSync, headerDest.LastSyncExternal);
		}

		/// <summary>
		/// Upserts the header row keyed by user, JalneLix id and email address. An existing row
		/// keeps its other fields and has only the Google ids and both sync times replaced. The
		/// saved object is returned to the caller.
		/// </summary>
		private GoogleCalendarHeaderLong AddJalneLixHeader(Guid id, string emailAddress, string googleCalendarId, string googleId,
			DateTime lastSync, DateTime lastSyncExternal)
		{
			Log.DebugFormat("ID={0}, GoogleId=\"{1}\", LS={2}, LSE={3}",
				GetIdLog(id), GetIdLog(googleId), lastSync, lastSyncExternal);
			using (Access access = Access.NewAccess(Constants.ServerDatabase))
			{
				var calendarHeader = new GoogleCalendarHeaderLong
				                     	{
				                     		UserId = m_userId,
											Id = id,
											EmailAddress = emailAddress,
				                     	};
				// Load gives null when there is no row for this key, and a new header is then
				// built from the arguments.
				calendarHeader = GoogleCalendarHeaderOps.Load(access, calendarHeader);
				if (calendarHeader != null)
				{
					calendarHeader.GoogleId = googleId;
					calendarHeader.GoogleCalendarId = googleCalendarId;
					calendarHeader.LastSync = lastSync;
					calendarHeader.LastSyncExternal = lastSyncExternal;
				}
				else
				{
					calendarHeader = new GoogleCalendarHeaderLong
					                 	{
					                 		Id = id,
					                 		UserId = m_userId,
											EmailAddress = emailAddress,
					                 		GoogleId = googleId,
											GoogleCalendarId = googleCalendarId,
					                 		LastSync = lastSync,
					                 		LastSyncExternal = lastSyncExternal
					                 	};
				}
				try
				{
					GoogleCalendarHeaderOps.SaveOrUpdate(access, calendarHeader);
				}
				catch (Exception ex)
				{
					Log.Error(String.Format("AddCalendarItemHeader: Could not add header {0}.", GetHeaderDestLog(calendarHeader)), ex);
					throw;
				}
				return calendarHeader;
			}
		}

		/// <summary>
		/// Reads the stored copy of the Google event through the DAO and wraps it as a sync item.
		/// </summary>
		protected override GoogleCalendarItem LoadEntityFromGoogle(GoogleCalendarHeader headerGoogle)
		{
			try
			{
				GoogleCalendar googleCalendar = m_googleCalendarDao.Load(m_emailAddress, headerGoogle.Id);
				var calendarItem = new GoogleCalendarItem(googleCalendar);
				return calendarItem;
			}
			catch (Exception ex)
			{
				Log.Error(String.Format("GetGoogleCalendarItem: An unexpected error occured.  Header=[{0}]",
					GetHeaderSrcLog(headerGoogle)), ex);
				throw;
			}
		}

		/// <summary>
		/// Every Confirm override returns true, so each planned batch of adds, updates and deletes
		/// goes ahead without a check.
		/// </summary>
		protected override bool ConfirmAddToSrc(IList<GoogleCalendarHeaderLong> addToSrcList)
		{
			return true;
		}

		protected override bool ConfirmAddToDest(IList<GoogleCalendarHeader> addToDestList)
		{
			return true;
		}

		protected override bool ConfirmUpdateToSrc(IList<GoogleSyncHeaderPair<GoogleCalendarHeader, GoogleCalendarHeaderLong>> updateToSrcList)
		{
			return true;
		}

		protected override bool ConfirmUpdateToDest(IList<GoogleSyncHeaderPair<GoogleCalendarHeader, GoogleCalendarHeaderLong>> updateToDestList)
		{
			return true;
		}

		protected override bool ConfirmDeleteFromSrc(IList<GoogleSyncHeaderPair<GoogleCalendarHeader, GoogleCalendarHeaderLong>> deleteFromSrcList)
		{
			return true;
		}

		protected override bool ConfirmDeleteFromDest(IList<GoogleSyncHeaderPair<GoogleCalendarHeader, GoogleCalendarHeaderLong>> deleteFromDestList)
		{
			return true;
		}

		/// <summary>
		/// Deletes the live Google event using the ids held in the JalneLix header, then removes
		/// that header row. If the service call throws, the header row is kept and the error is
		/// rethrown.
		/// </summary>
		protected override void DeleteEntityFromGoogle(GoogleCalendarHeader headerSrc, GoogleCalendarHeaderLong headerDest)
		{
			try
			{
				m_googleCalendarService.DeleteEvent(headerDest.GoogleCalendarId, headerDest.GoogleId);
				Thread.Sleep(m_sanityInterval);
			}
			catch (Exception ex)
			{
				Log.Error(String.Format("DeleteGoogleCalendarItem: Could not delete, header=[{0}]",
					GetHeaderSrcLog(headerSrc)), ex);
				Thread.Sleep(m_sanityInterval);
				throw;
			}
			// This runs only after Google accepted the delete, so a failed delete leaves the link
			// in place for a later pass.
			DeleteCalendarItemHeader(headerDest);
		}

		/// <summary>
		/// A null header is ignored. Database errors are logged and rethrown.
		/// </summary>
		private void DeleteCalendarItemHeader(GoogleCalendarHeaderLong header)
		{
			if (header == null) return;
			try
			{
				using (Access access = Access.NewAccess(Constants.ServerDatabase))
				{
					GoogleCalendarHeaderOps.Delete(access, header);
				}
			}
			catch (Exception ex)
			{
				Log.Error(String.Format("DeleteCalendarItemHeader: Delete failed on {0}", GetHeaderDestLog(header)), ex);
				throw;
			}
		}

		protected override void DeleteGoogleHeader(GoogleCalendarHeader headerSrc)
		{
			Log.DebugFormat("DeleteGoogleHeader({0})", GetHeaderSrcLog(headerSrc));
			// The delete is keyed only by GoogleId, because a Google header has no JalneLix id.
			GoogleCalendarHeaderLong calendarHeader = new GoogleCalendarHeaderLong { GoogleId = headerSrc.Id, };
			try
			{
				using (Access access = Access.NewAccess(Constants.ServerDatabase))
				{
					GoogleCalendarHeaderOps.Delete(access, calendarHeader);
				}
			}
			catch (Exception ex)
			{
				Log.Error(String.Format("DeleteGoogleHeader: Delete failed on {0}", GetHeaderSrcLog(headerSrc)), ex);
				throw;
			}
		}

		protected override void DeleteJalneLixHeader(GoogleCalendarHeaderLong headerDest)
		{
			Log.DebugFormat("DeleteJalneLixHeader({0})", GetHeaderDestLog(headerDest));
			try
			{
				using (Access access = Access.NewAccess(Constants.ServerDatabase))
				{
					GoogleCalendarHeaderOps.Delete(access, headerDest);
				}
			}
			catch (Exception ex)
			{
				Log.Error(String.Format("DeleteJalneLixHeader: Delete failed on {0}", GetHeaderDestLog(headerDest)), ex);
				throw;
			}
		}

		/// <summary>
		/// Copies a Google event into JalneLix. The master and every exception that is not deleted
		/// are stamped with this user as owner and creator and get the default privacy. Their
		/// bodies are uploaded, the item is inserted as an unread received item, and a NewCalendar
		/// message is sent.
		/// </summary>
		protected override CalendarSyncItem AddGoogleEntityToJalneLix(GoogleCalendarItem entitySrc)
		{
			try
			{
				using (Access access = Access.NewAccess(Constants.ServerDatabase))
				{
					ItemNew itemNew = new ItemNew
					                  	{
					                  		UserId = m_userId,
					                  		ItemType = ItemType.Calendar,
					                  		Direction = ItemDirection.Received,
					                  		IsKnown = false,
					                  		IsRead = false,
					                  	};

					entitySrc.Item.CalendarLong.Calendar.OwnerId = m_userId;
					entitySrc.Item.CalendarLong.Calendar.CreatorId = m_userId;
					entitySrc.Item.CalendarLong.Calendar.IsPrivate = m_appointmentsPrivateByDefault;
					
					// Uploads the body text as a new MHT file when it differs from the stored one,
					// and updates BodyBinaryFileId.
					this.ImportBodyAppointment(entitySrc.Item.CalendarLong);

					if (entitySrc.Item.CalendarLong.Recurrence != null)
					{
						foreach (RecurrenceException item in entitySrc.Item.CalendarLong.Recurrence.RecurrenceExceptions)
						{
							// Deleted exceptions get no body upload and no ownership stamping.
							if (item.Deleted) continue;
							this.ImportBodyAppointment(item.CalendarLong);
							item.CalendarLong.Calendar.OwnerId = m_userId;
							item.CalendarLong.Calendar.CreatorId = m_userId;
							item.CalendarLong.Calendar.IsPrivate = m_appointmentsPrivateByDefault;
						}
					}

					// The inserted result, not the Google copy, is what gets announced and
					// returned, so later steps use the JalneLix ids.
					CalendarLong newCalendarLong = CalendarOps.InsertSyncedItem(access, entitySrc.Item.CalendarLong, itemNew);
					// A failed notification is only logged. The item is already inserted and is
					// still returned.
					try
					{
						List<Guid> sendToIds = new List<Guid>();
						// Recipients are the owner's subscribers followed by the owner.
						sendToIds.AddRange(CalendarOps.GetSubscribers(access, newCalendarLong.Calendar.OwnerId));
						sendToIds.Add(newCalendarLong.Calendar.OwnerId);
						CalendarClientRecord ccr = new CalendarClientRecord(CalendarMessageType.NewCalendar,
																				newCalendarLong.Calendar.OwnerId, newCalendarLong.Calendar);

						MessageEventArgs args = new MessageEventArgs(MessageType.CalendarChange, ccr) { ToUserIds = sendToIds };
						ProcessMessage.SendMessage(ConfigurationManager.AppSettings["LogExchange"], "JalneLix * Calendar", args);
						Log.DebugFormat("CalendarSync JalneLix * CalendarChange for {0}", newCalendarLong.Calendar.Id);
					}
					catch (Exception ex)
					{
						Log.Error("CalendarSync JalneLix * CalendarChange " + ex.Message);
					}

					CalendarSyncItem entityDest = new CalendarSyncItem {CalendarLong = newCalendarLong};
					return entityDest;
				}
			}
			catch (Exception ex)
			{
				Log.Error(String.Format("AddGoogleCalendarItemToJalneLix: *=[{0}]", GetIdLog(entitySrc.Id)), ex);
				throw;
			}
		}

		/// <summary>
		/// Merges a Google event into the existing JalneLix appointment, re-uploads any changed
		/// bodies, saves it and returns the newest ModifiedOn of the master and its exceptions as
		/// the header time.
		/// </summary>
		protected override DateTime UpdateGoogleEntityToJalneLix(GoogleCalendarItem entitySrc,
			GoogleCalendarHeaderLong headerDest)
		{
			try
			{
				using (Access access = Access.NewAccess(Constants.ServerDatabase))
				{
					CalendarLong oldItemLong = CalendarOps.Read(access, headerDest.Id);

					// The stored body text is loaded first, so UpdateJalneLixCalendar starts from
					// the current text and not null when Google sends no change.
					if (oldItemLong.Calendar.BodyBinaryFileId != Guid.Empty)
					{
						string bodyFile = this.m_transferClient.GetFile(oldItemLong.Calendar.BodyBinaryFileId);
						if (File.Exists(bodyFile))
						{
							string bodyText = MhtLib.GetTextBody(bodyFile);
							oldItemLong.BodyText = bodyText;
						}
					}

					// The merge starts from the stored appointment, so fields Google does not
					// carry come from oldItemLong.
					CalendarLong newItemLong = GoogleCalendarSyncUtils.UpdateJalneLixCalendar(entitySrc.Item, oldItemLong);

					this.ImportBodyAppointment(newItemLong);
					if (newItemLong.Recurrence != null)
					{
						foreach (RecurrenceException item in newItemLong.Recurrence.RecurrenceExceptions)
						{
							if (item.Deleted) continue;
							this.ImportBodyAppointment(item.CalendarLong);
							item.CalendarLong.Calendar.OwnerId = m_userId;
							item.CalendarLong.Calendar.CreatorId = m_userId;
							item.CalendarLong.Calendar.IsPrivate = m_appointmentsPrivateByDefault;
						}
					}

					// The saved result, not newItemLong, supplies the ModifiedOn values used
					// below.
					CalendarLong itemLong = CalendarOps.UpdateSyncedItem(access, newItemLong);
					// This applies the same newest-of-master-and-exceptions rule as
					// AddJalneLixHeader, so the time returned for the header matches what a later
					// comparison computes.
					DateTime maxModDate = itemLong.Calendar.ModifiedOn;
					if (itemLong.Recurrence != null && itemLong.Recurrence.RecurrenceExceptions != null &&
						itemLong.Recurrence.RecurrenceExceptions.Count > 0)
					{
						DateTime exceptionModifiedOn = itemLong.Recurrence.RecurrenceExceptions.Max(
								(re => re.CalendarLong.Calendar.ModifiedOn));
						if (exceptionModifiedOn > maxModDate)
							maxModDate = exceptionModifiedOn;
					}

					// As in the add path, notification errors are logged and swallowed after the
					// update is saved.
					try
					{
						List<Guid> sendToIds = new List<Guid>();
						sendToIds.AddRange(CalendarOps.GetSubscribers(access, itemLong.Calendar.OwnerId));
						sendToIds.Add(itemLong.Calendar.OwnerId);

						const string queueName = "JalneLix * Calendar";

						var record = new CalendarClientRecord(CalendarMessageType.CalendarItemUpdated, itemLong.Calendar.OwnerId, itemLong.Calendar);
						var args = new MessageEventArgs(MessageType.CalendarChange, record)
							{
								ToUserIds = sendToIds
							};

						string appId = ConfigurationManager.AppSettings["LogExchange"];
						ProcessMessage.SendMessage(appId, queueName, args);
						Log.Debug("CalendarSync JalneLix * CalendarItemChange for " + record.Calendar.Id);
					}
					catch (Exception ex)
					{
						Log.Error("CalendarSync JalneLix * CalendarItemChange " + ex.Message);
					}
					return maxModDate;
				}
			}
			catch (Exception ex)
			{
				Log.Error(String.Format("UpdateGoogleCalendarItemToJalneLix: *=[{0}]", GetIdLog(entitySrc.Id)), ex);
				throw;
			}
		}

		/// <summary>
		/// Compares the stored body text with entity.BodyText and uploads a new body only when they
		/// differ. For example, a stored "Hi" against a BodyText of "Hi there" uploads a new file.
		/// A stored empty text against a null BodyText counts as equal and uploads nothing.
		/// </summary>
		private void ImportBodyAppointment(CalendarLong entity)
		{
			string bodyAppointment = null;
			if (entity.Calendar.BodyBinaryFileId != Guid.Empty)
			{
				string bodyFileExisting = this.m_transferClient.GetFile(entity.Calendar.BodyBinaryFileId);
				if (File.Exists(bodyFileExisting))
				{
					bodyAppointment = MhtLib.GetTextBody(bodyFileExisting);
					// Empty stored text is made null so that it matches a null BodyText and does
					// not cause an upload.
					if (bodyAppointment == String.Empty) bodyAppointment = null;
				}
			}

			if (bodyAppointment != entity.BodyText)
			{
				// Encoding keeps the text from being read as markup inside the HTML template. For
				// example, "<b>" becomes "&lt;b&gt;".
				string htmEncodeBody = System.Web.HttpUtility.HtmlEncode(entity.BodyText);
				string body = String.Format(Resources.HtmlTemplate, htmEncodeBody);

				string bodyFile = MhtLib.ConvertHtmlBodyToMht(new HtmlTextItem(body));

				TransferFileInfo fileInfo = new TransferFileInfo(
				    bodyFile, null, null, new EntityBase(EntityType.Calendar, this.m_userId),
				    BinaryFileUploadType.RawMime);
				// The new file id replaces the old one on the entity. The caller then persists it
				// with the appointment.
				Guid bodyFileId = this.m_transferClient.UploadFile(fileInfo);
				entity.Calendar.BodyBinaryFileId = bodyFileId;
			}
		}

		/// <summary>
		/// Converts a JalneLix appointment into a Google event with the configured time zone and
		/// default reminders. It saves the master and then each exception to the default calendar,
		/// and stores the combined result through the DAO. The returned item wraps the stored
		/// record.
		/// </summary>
		protected override GoogleCalendarItem AddJalneLixEntityToGoogle(CalendarSyncItem entityDest)
		{
			try
			{
				var googleCalendar = new GoogleCalendar { CalendarLong = entityDest.CalendarLong };
				GoogleEvent googleEvent = GoogleCalendarSyncUtils.GoogleCalendarToCalendar(
					googleCalendar, m_calendarTimeZoneId, m_defaultReminders);
				Event calendarResponse = m_googleCalendarService.SaveEvent(m_defaultCalendarId, googleEvent.EventEntry);

				var googleExceptions = new List<Event>();
				foreach (Event e in googleEvent.Exceptions)
				{
					// This is the same lone-organizer removal as for updates. An exception with
					// no Attendees list (a cancelled occurrence has none) is sent as it is.
					EventAttendee organizer = e.Attendees?.SingleOrDefault(ea => ea.Organizer ?? false);
					if (organizer != null && e.Attendees.Count == 1)
					{
						e.Attendees.Remove(organizer);
					}
					Event exceptionEvent = m_googleCalendarService.SaveEvent(m_defaultCalendarId, e);
					googleExceptions.Add(exceptionEvent);
				}
				// The saved responses are stored, not the request objects, so ids and times
				// assigned by Google are kept.
				googleCalendar = GoogleCalendarSyncUtils.CalendarToGoogleCalendar(calendarResponse, m_emailAddress,
					m_defaultReminders, googleExceptions);
				googleCalendar.EmailAddress = m_emailAddress;
				googleCalendar.GoogleCalendarId = m_defaultCalendarId;
				googleCalendar = m_googleCalendarDao.SaveOrUpdate(googleCalendar);

				// A single pause follows all the saves. The exception saves above run back to
				// back.
				Thread.Sleep(m_sanityInterval);
				return new GoogleCalendarItem(googleCalendar);
			}
			catch (Exception ex)
			{
				Log.Error(String.Format("AddJalneLixCalendarItemToGoogle: *=[{0}]", GetIdLog(entityDest.Id)), ex);
				Thread.Sleep(m_sanityInterval);
				throw;
			}
		}

		/// <summary>
		/// Deletes the appointment by the header's JalneLix id. The deleted calendar returned by
		/// DeleteSyncedItem supplies the owner and data for the CalendarItemDeleted message.
		/// </summary>
		protected override void DeleteEntityFromJalneLix(GoogleCalendarHeaderLong calendarHeader, GoogleCalendarHeader googleItemHeader)
		{
			try
			{
				using (Access access = Access.NewAccess(Constants.ServerDatabase))
				{
					Calendar.Calendar item = CalendarOps.DeleteSyncedItem(access, calendarHeader.Id);
					//remove notification
					try
					{
						List<Guid> sendToIds = new List<Guid>();
						sendToIds.AddRange(CalendarOps.GetSubscribers(access, item.OwnerId));
						sendToIds.Add(item.OwnerId);
						CalendarClientRecord ccr = new CalendarClientRecord(CalendarMessageType.CalendarItemDeleted, item.OwnerId, item);
						MessageEventArgs args = new MessageEventArgs(MessageType.CalendarChange, ccr) { ToUserIds = sendToIds };
						ProcessMessage.SendMessage(ConfigurationManager.AppSettings["LogExchange"], "JalneLix * Calendar", args);
						Log.DebugFormat("CalendarSync JalneLix * CalendarItemChange for {0}", item.Id);
					}
					catch (Exception ex)
					{
						Log.Error("CalendarSync JalneLix * CalendarItemChange " + ex.Message);
					}
				}
			}
			catch (Exception ex)
			{
				Log.Error(String.Format("DeleteJalneLixCalendarItem: Could not delete, header=[{0}]",
					GetHeaderDestLog(calendarHeader)), ex);
				throw;
			}
		}

		/// <summary>
		/// Reads the appointment and fills BodyText from its MHT file for the master and for each
		/// exception that is not deleted. The entity id is taken from the header.
		/// </summary>
		protected override CalendarSyncItem LoadEntityFromJalneLix(GoogleCalendarHeaderLong headerJalneLix)
		{
			try
			{
				using (Access access = Access.NewAccess(Constants.ServerDatabase))
				{
					CalendarLong calendarItemLong = CalendarOps.Read(access, headerJalneLix.Id);
					calendarItemLong.BodyText = this.ExportBodyAppointment(calendarItemLong.Calendar.BodyBinaryFileId);

					if (calendarItemLong.Recurrence != null)
					{
						foreach (RecurrenceException item in calendarItemLong.Recurrence.RecurrenceExceptions)
						{
							if (item.Deleted) continue;
							item.CalendarLong.BodyText = this.ExportBodyAppointment(item.CalendarLong.Calendar.BodyBinaryFileId);
						}
					}
					var entityDest = new CalendarSyncItem
					                 	{
					                 		CalendarLong = calendarItemLong,
					                 		Id = headerJalneLix.Id,
					                 	};
					return entityDest;
				}
			}
			catch (Exception ex)
			{
				Log.Error(String.Format("GetJalneLixCalendarItem: Could not load.  Header=[{0}]",
					GetHeaderDestLog(headerJalneLix)), ex);
				throw;
			}
		}

		/// <summary>
		/// Returns null when there is no file id or the fetched file does not exist. Unlike
		/// ImportBodyAppointment, an empty text is returned as it is.
		/// </summary>
		private string ExportBodyAppointment(Guid id)
		{
			if (id != Guid.Empty)
			{
				string bodyFile = this.m_transferClient.GetFile(id);
				if (File.Exists(bodyFile))
				{
					string textBody = MhtLib.GetTextBody(bodyFile);
					return textBody;
				}
			}
			return null;
		}

		/// <summary>
		/// Loads the live Google event, merges the JalneLix appointment into it using the reminders
		/// of the matching folder, and updates the master. It then saves each exception and returns
		/// the newest Google Updated time in UTC.
		/// </summary>
		protected override DateTime UpdateJalneLixEntityToGoogle(CalendarSyncItem entityDest,
			GoogleCalendarHeader headerGoogle)
		{
			try
			{
				var googleCalendar = new GoogleCalendar { CalendarLong = entityDest.CalendarLong };
				Event oldEvent = m_googleCalendarService.LoadEvent(headerGoogle.GoogleCalendarId, headerGoogle.GoogleId);
				var oldGoogleEvent = new GoogleEvent {EventEntry = oldEvent};
				// Single throws when no folder, or more than one folder, has this calendar id. The
				// outer catch then logs the error and rethrows it.
				IList<EventReminder> reminders = Folders.Single(e => e.EntryId == headerGoogle.GoogleCalendarId).Reminders;
				GoogleEvent googleEvent = GoogleCalendarSyncUtils.UpdateGoogleCalendar(googleCalendar,
					oldGoogleEvent, m_calendarTimeZoneId, reminders);

				// If the organizer is the only attendee, the list is emptied before sending. For
				// example, [organizer] becomes [], while [organizer, guest] stays unchanged.
				EventAttendee organizer = googleEvent.EventEntry.Attendees.SingleOrDefault(ea => ea.Organizer ?? false);
				if (organizer != null && googleEvent.EventEntry.Attendees.Count == 1)
				{
					googleEvent.EventEntry.Attendees.Remove(organizer);
				}
				Event calendarResponse = m_googleCalendarService.UpdateEvent(headerGoogle.GoogleCalendarId, googleEvent.EventEntry);
				Thread.Sleep(m_sanityInterval);

				DateTime lastModified = calendarResponse.Updated.Value.ToUniversalTime();
				foreach (Event e in googleEvent.Exceptions)
				{
					// Each exception has its own try, so one failed exception is logged and
					// skipped, and the rest are still saved.
					try
					{
						if (e.Attendees != null)
						{
							organizer = e.Attendees.SingleOrDefault(ea => ea.Organizer ?? false);
							if (organizer != null && e.Attendees.Count == 1)
							{
								e.Attendees.Remove(organizer);
							}
						}
						Event exceptionResponse = m_googleCalendarService.SaveEvent(headerGoogle.GoogleCalendarId, e);
						Thread.Sleep(m_sanityInterval);
						DateTime updatedException = exceptionResponse.Updated.Value.ToUniversalTime();
						// The newest Updated value among the master and the saved exceptions
						// becomes the returned time.
						if (updatedException > lastModified)
							lastModified = updatedException;
					}
					catch (Exception ex)
					{
						Log.Error("UpdateJalneLixCalendarItemToGoogle: Error updating exception of recurring event", ex);
					}
				}
				// The millisecond part is removed. For example, 10:15:30.250 becomes 10:15:30.000.
				return lastModified - TimeSpan.FromMilliseconds(lastModified.Millisecond);
			}
			catch (Exception ex)
			{
				Log.Error(String.Format("UpdateJalneLixCalendarItemToGoogle: *=[{0}]", GetIdLog(entityDest.Id)), ex);
				Thread.Sleep(m_sanityInterval);
				throw;
			}
		}

		protected override int GetAverageHeaderKeys()
		{
			return 3;
		}
	}
}
