/*
 * Customizes the generic per-email sync step for Gmail. After the base class loads an external
 * email, it tags the message with directions based on which configured sync labels it carries.
 * After a local-side change, it moves the email's EML files into the mail folder of the injected
 * email sync service. Changes flowing toward the local side are not written: updates only mark the
 * state as CannotSync, and deletions only drop the state record.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PELDEBEX.ServerCluster.Module;
using PELDEBEX.ServerCluster.Sync.Import;
using PELDEBEX.ServerCluster.Sync.Integration;
using PELDEBEX.Utils.Common;
using PELDEBEX.Utils.Mail;
using Path = System.IO.Path;

namespace PELDEBEX.ServerCluster.Sync.Google {
	public class GoogleEmailSyncEngineEntityService:
		DefaultSyncEngineEntityService<Guid, JalneLixEmailHeader, JalneLixEmail, string, 
			GoogleEmailHeader, GoogleEmail, 
			GoogleEmailSyncEntityState, GoogleEmailSyncInfo>,
		IGoogleEmailSyncEngineEntityService {
		/// <summary>
		/// Supplies MailFolder, the destination for EML files moved after a local-side change.
		/// </summary>
		private readonly IEmailSyncService m_emailSyncService;

		public GoogleEmailSyncEngineEntityService(IGoogleEmailSyncAccountInfoService accountInfoService,
			IGoogleEmailSyncJalneLixEntityService syncJalneLixEntityService,
			IGoogleEmailSyncExternalEntityService syncExternalEntityService,
			IGoogleEmailSyncEngineConvertService syncEngineConvertService,
			IGoogleEmailSyncEngineEntityStateService syncEngineEntityStateService,
			IEmailSyncService emailSyncService) : base(accountInfoService,
			syncJalneLixEntityService, syncExternalEntityService, syncEngineConvertService,
			syncEngineEntityStateService) {
			m_emailSyncService = emailSyncService;
		}

		/// <summary>
		/// Narrows the base account to GoogleAccount to reach its Config label lists and
		/// EmailAddress; the cast throws InvalidCastException if the base holds another account
		/// type.
		/// </summary>
		private GoogleAccount Account => (GoogleAccount) base.Account;

		protected override string ExternalSourceName => MailSource.Google;

		protected override async Task<GoogleEmail> LoadExternalEntity(GoogleEmailSyncEntityState syncEntityState,
			IExtendProgress<AsyncRequestProgress> progress, CancellationToken token) {

			var externalEntity = await base.LoadExternalEntity(syncEntityState, progress, token);

			// A null from the base load is passed on unchanged, so no direction is added.
			if(externalEntity == null) {
				return null;
			}

			var labelIds = externalEntity.LabelIds;
			// Each check is true when any configured folder's Id appears among the message's label
			// ids; a message can match both lists and then goes through both branches below.
			var hasOutgoingLabel = Account.Config.OutgoingEmailSyncFolders.Any(m => labelIds.Contains(m.Id));
			var hasIncomingLabel = Account.Config.IncomingEmailSyncFolders.Any(m => labelIds.Contains(m.Id));

			if (hasOutgoingLabel) {

				// Under an outgoing label the sender decides the direction. The EML file is parsed
				// and its From address compared with the account address: a message from the
				// account's own address becomes Outgoing, and one from any other address becomes
				// Incoming. The using declaration disposes the parsed message at the end of the
				// block.
				using var mailMessage = new MailMessage(externalEntity.EmlFilePath);
				var emailDirection = mailMessage.FromAddress.EqualsInvariant(Account.EmailAddress) ?
					EmailDirection.Outgoing : EmailDirection.Incoming;
				externalEntity.EmailDirections.Add(emailDirection);
			}

			// Incoming labels add Incoming without parsing, so a message under both kinds of label
			// gets a second Add call here.
			if(hasIncomingLabel) {
				var emailDirection = EmailDirection.Incoming;
				externalEntity.EmailDirections.Add(emailDirection);
			}

			return externalEntity;
		}

		protected override async Task UpdateSyncEntityStateSyncInfo(GoogleEmailSyncEntityState syncEntityState,
			JalneLixEmail jalneLixEntity, bool isJalneLixChanged, GoogleEmail externalEntity, bool isExternalChanged,
			bool isDeleteOperation) {
			await base.UpdateSyncEntityStateSyncInfo(syncEntityState, jalneLixEntity, isJalneLixChanged, externalEntity,
				isExternalChanged, isDeleteOperation);

			// Files are moved only after the base has recorded the sync info, and only when the
			// local email changed and this is not a delete. Each EML file keeps its file name but
			// moves into the mail folder.
			if (!isJalneLixChanged || isDeleteOperation) {
				return;
			}
			foreach (var emlFilePath in jalneLixEntity.EmlFilePaths) {
				File.Move(emlFilePath, Path.Combine(m_emailSyncService.MailFolder, Path.GetFileName(emlFilePath)));
			}
		}

		/// <summary>
		/// Does not write the external email locally; it only marks the state as CannotSync through
		/// the base helper.
		/// </summary>
		protected override async Task UpdateToJalneLix(GoogleEmailSyncEntityState syncEntityState,
			IExtendProgress<AsyncRequestProgress> progress, CancellationToken token) {
			await MarkSyncEntityState(syncEntityState, true, SyncEntityState.CannotSync, true, false, false);
		}

		protected override async Task DeleteFromJalneLix(GoogleEmailSyncEntityState syncEntityState,
			IExtendProgress<AsyncRequestProgress> progress, CancellationToken token) {
			// Removes only the sync state record matched by RealId; no local email is touched
			// here.
			await m_syncEngineEntityStateService.DeleteByRealId(syncEntityState.RealId);
		}

		/// <summary>
		/// Both sides use the subject as the display name.
		/// </summary>
		protected override string GetDisplayName(JalneLixEmail jalneLixEntity) {
			return jalneLixEntity.Subject;
		}

		protected override string GetDisplayName(GoogleEmail externalEntity) {
			return externalEntity.Subject;
		}
	}
}
