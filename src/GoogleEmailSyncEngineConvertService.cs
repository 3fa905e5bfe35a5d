/*
 * Turns a Google email held as an .eml file on disk into a JalneLix email. It stamps internal
 * user, address and id headers onto the loaded message, then saves one copy per email direction
 * beside the source file. Only the external-to-JalneLix direction works; the reverse throws
 * NotSupportedException. The inherited Account must be a GoogleAccount, because its email address
 * goes into the headers.
 */
#region Using Directives

using System;
using System.IO;
using System.Threading.Tasks;
using PELDEBEX.ServerCluster.Module;
using PELDEBEX.ServerCluster.Sync.Import;
using PELDEBEX.ServerCluster.Sync.Integration;
using PELDEBEX.Utils.Common;
using PELDEBEX.Utils.Mail;

#endregion

namespace PELDEBEX.ServerCluster.Sync.Google
{
    /// <summary>
    /// Converts <see cref="GoogleEmail"/> external entity to/from Info·Flo entity.
    /// </summary>
    public class GoogleEmailSyncEngineConvertService : DefaultSyncEngineConvertService<JalneLixEmail, GoogleEmail>, IGoogleEmailSyncEngineConvertService
    {
        #region Private Properties

        /// <summary>
        /// The cast throws InvalidCastException if the base service holds any other account type.
        /// </summary>
        private GoogleAccount PrivAccount => (GoogleAccount)Account;

        #endregion

        #region Public Methods

        public override Task<JalneLixEmail> ConvertExternalToJalneLix(GoogleEmail externalEntity, JalneLixEmail jalneLixEntity = default)
        {
            if (externalEntity == null)
            {
                throw new ArgumentNullException(message: "The external entity cannot be null.", paramName: "externalEntity");
            }

            if (String.IsNullOrWhiteSpace(externalEntity.EmlFilePath))
            {
                throw new ArgumentOutOfRangeException(message: "The external Google email's eml file path cannot be null.", paramName: nameof(externalEntity));
            }

            // A file that exists but has zero length is rejected as well.
            if (!File.Exists(externalEntity.EmlFilePath) || new FileInfo(externalEntity.EmlFilePath).Length == default)
            {
                throw new ArgumentOutOfRangeException(message: $"The external Google email eml file '{externalEntity.EmlFilePath}' does not exist or is empty.", paramName: nameof(externalEntity));
            }

            // A caller-supplied target is refused because the conversion always builds a fresh
            // entity with its own list of file paths.
            if (jalneLixEntity != null)
            {
                throw new ArgumentOutOfRangeException(message: "This syncEngine only convert from external to a JalneLix eml file.", paramName: nameof(jalneLixEntity));
            }

            jalneLixEntity = new JalneLixEmail();

            string EmlPath = externalEntity.EmlFilePath;
            string extension = Path.GetExtension(EmlPath);
            string FileNameWithoutExtension = Path.GetFileNameWithoutExtension(EmlPath);
            string directoryName = Path.GetDirectoryName(EmlPath);
            // The same loaded message is reused for every direction, and it is disposed only after
            // all copies are saved.
            using (IMailMessage message = new MailMessage(EmlPath))
            {
                message.AddHeader(InternalEmailHeaderType.GetHeaderName(EmailHeaderType.UserId), Account.OwnerId.ToString(), true);
                message.AddHeader(InternalEmailHeaderType.GetHeaderName(EmailHeaderType.UserEmailAddress), PrivAccount.EmailAddress, true);
                message.AddHeader(InternalEmailHeaderType.GetHeaderName(EmailHeaderType.EmailId), externalEntity.Id, true);

                foreach (EmailDirection emailDirection in externalEntity.EmailDirections)
                {
                    // Clears the folder header left by the previous iteration, so each saved copy
                    // carries only its own direction.
                    message.RemoveHeader(EmailHeaderType.EmailFolder);
                    message.AddHeader(InternalEmailHeaderType.GetHeaderName(EmailHeaderType.EmailFolder), emailDirection.ToString(), true);

                    // For example, C:\mail\abc.eml with a direction named D becomes
                    // C:\mail\abc__D.eml.
                    string filePath = Path.Combine(directoryName, FileNameWithoutExtension + "__" + emailDirection.ToString() + extension);
                    message.Save(filePath);

                    // With no directions, nothing is saved and the list stays empty. A repeated
                    // direction writes to the same path and adds that path twice.
                    jalneLixEntity.EmlFilePaths.Add(filePath);
                }
            }

            jalneLixEntity.Subject = externalEntity.Subject;

            // All the work runs synchronously, so the result is returned as an already-completed
            // task.
            return Task.FromResult(result: jalneLixEntity);
        }

        public override Task<GoogleEmail> ConvertJalneLixToExternal(JalneLixEmail jalneLixEntity, GoogleEmail externalEntity = default)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
