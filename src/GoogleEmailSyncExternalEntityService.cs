using System;
using System.IO;
using System.Threading.Tasks;
using Google.Apis.Gmail.v1.Data;
using PELDEBEX.ServerCluster.Module;
using PELDEBEX.ServerCluster.Sync.Import;
using PELDEBEX.Utils.Common;
using PELDEBEX.Utils.Mail;

namespace PELDEBEX.ServerCluster.Sync.Google
{
    /// <summary>
    /// Define Email sync external entity service
    /// </summary>
    public class GoogleEmailSyncExternalEntityService : DefaultSyncExternalEntityService<string, GoogleEmailHeader, GoogleEmail>,
        IGoogleEmailSyncExternalEntityService
    {
        private readonly IGoogleEmailApiService _googleEmailApiService;
        private readonly IGoogleSyncTempFolderService _googleSyncTempFolderService;

        /// <summary>
        /// Google Email sync external entity service constructor
        /// </summary>
        /// <param name="googleEmailApiService">Google Email Api service</param>
        /// <param name="googleSyncTempFolderService">Google sync temp folder service</param>
        /// <param name="dateTime">Date time service</param>
        public GoogleEmailSyncExternalEntityService(IGoogleEmailApiService googleEmailApiService, IGoogleSyncTempFolderService googleSyncTempFolderService,
            IDateTime dateTime) : base(dateTime)
        {
            _googleEmailApiService = googleEmailApiService;
            _googleSyncTempFolderService = googleSyncTempFolderService;
        }

        /// <summary>
        /// Get external entity
        /// </summary>
        /// <param name="account">Account</param>
        /// <param name="id">External id</param>
        /// <returns>External entity</returns>
        public override async Task<GoogleEmail> Get(AccountBase account, string id)
        {
            var googleAccount = (GoogleAccount)account;

            Guid googleTokenId = googleAccount.Token.Id;

            // The message is requested through the token id of the account's stored OAuth token.
            Message nativeMessage = await _googleEmailApiService.Get(googleTokenId, id);

            // Raw is base64url encoded. Mapping '_' to '/' and '-' to '+' turns it into standard
            // base64, which Convert.FromBase64String accepts.
            byte[] emlFileData = Convert.FromBase64String(nativeMessage.Raw.Replace("_", "/").Replace("-", "+"));

            // The temporary file is placed in a folder for each mailbox, under a random name, so
            // concurrent downloads do not collide.
            string emlFilePath = _googleSyncTempFolderService.GetRandomFileNameInFolder(googleAccount.EmailAddress, Constants.EmlFileExtension);

            File.WriteAllBytes(emlFilePath, emlFileData);

            // InternalDate is in Unix milliseconds, for example 1700000000000 maps to 2023-11-14
            // 22:13:20 UTC. When it is missing, the current UTC time is used instead. The
            // .DateTime result has an Unspecified kind but holds a UTC value.
            DateTime modifiedOn = DateTimeOffset.FromUnixTimeMilliseconds(nativeMessage.InternalDate ?? new DateTimeOffset(m_dateTime.UtcNow, TimeSpan.Zero).ToUnixTimeMilliseconds()).DateTime;

            var email = new GoogleEmail()
            {
                Id = id,
                EmlFilePath = emlFilePath,
                LabelIds = nativeMessage.LabelIds,
                ModifiedOn = modifiedOn
            };

            // The file written above is parsed again only to read the Subject and Date headers.
            // The file itself stays on disk through EmlFilePath.
            using (var mailMessage = new MailMessage(emlFilePath))
            {
                email.Subject = mailMessage.Subject;
                email.Date = mailMessage.Date;
            }

            return email;
        }

        /// <summary>
        /// Save external entity
        /// </summary>
        /// <param name="account">Account</param>
        /// <param name="entity">External entity</param>
        /// <returns>Saved external entity</returns>
        public override Task<GoogleEmail> Save(AccountBase account, GoogleEmail entity)
        {
            // Writing to the mailbox is never supported, in line with the add-only import rules.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Update external entity
        /// </summary>
        /// <param name="account">Account</param>
        /// <param name="entity">External entity</param>
        /// <returns>Saved external entity</returns>
        public override Task<GoogleEmail> Update(AccountBase account, GoogleEmail entity)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Delete external entity
        /// </summary>
        /// <param name="account">Account</param>
        /// <param name="id">External Id</param>
        /// <returns>Task</returns>
        public override Task Delete(AccountBase account, string id)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Get external id
        /// </summary>
        /// <param name="entity">External entity</param>
        /// <returns>External id</returns>
        public override string GetId(GoogleEmail entity)
        {
            return entity.Id;
        }

        /// <summary>
        /// Get external entity header
        /// </summary>
        /// <param name="account">Account</param>
        /// <param name="entity">External entity</param>
        /// <param name="isDeleteOperation">Is delete operation mode</param>
        /// <returns>External entity header</returns>
        public override GoogleEmailHeader GetEntityHeader(AccountBase account, GoogleEmail entity, bool isDeleteOperation)
        {
            // ModifiedOn serves as the header timestamp. It comes from InternalDate, so a
            // message's timestamp never changes between runs.
            return new GoogleEmailHeader
            {
                Id = entity.Id,
                Timestamp = entity.ModifiedOn,
                IsRemoved = isDeleteOperation
            };
        }
    }
}
