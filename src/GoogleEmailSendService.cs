/*
 * Sends a stored .eml file through the Gmail API. It loads the file as a MailMessage and encodes
 * its raw bytes as URL-safe base64 into a Gmail Message. It then passes that message to the
 * injected API service together with the token id. Failures are logged and rethrown, and the
 * message is saved whether or not sending succeeded.
 */
using Microsoft.Extensions.Logging;
using System;
using System.IO;
using System.Threading.Tasks;
using PELDEBEX.Utils.Common;
using PELDEBEX.Utils.Mail;

namespace PELDEBEX.ServerCluster.Sync.Google
{
    public class GoogleEmailSendService : IGoogleEmailSendService
    {
        private readonly ILogger _logger;
        private readonly IGoogleEmailApiService _googleEmailApiService;

        public GoogleEmailSendService(IGoogleEmailApiService googleEmailApiService)
        {
            _logger = AppLogger.CreateLogger(System.Reflection.MethodBase.GetCurrentMethod()?.DeclaringType);
            _googleEmailApiService = googleEmailApiService;
        }

        public async Task SendEmail(Guid googleTokenId, string emlFilePath)
        {
            // The path is checked first so that a missing file fails at once, with the path
            // included in the error text.
            if (!File.Exists(emlFilePath))
            {
                throw new ApplicationException("File trống không tồn tại: " + emlFilePath);
            }

            var mailMessage = new MailMessage(emlFilePath);
            try
            {
                string rawString = System.Convert.ToBase64String(mailMessage.GetMessageRawData());
                // This switches standard base64 to the URL-safe alphabet used by Gmail raw
                // messages, so "a+b/" becomes "a-b_". Any "=" padding is left in place.
                rawString = rawString.Replace("+", "-").Replace("/", "_");
                var emailMessage = new global::Google.Apis.Gmail.v1.Data.Message { Raw = rawString };

                await _googleEmailApiService.SendEmail(googleTokenId, emailMessage);
            }
            catch (Exception e)
            {
                // Send failures are logged and passed on, so the caller learns that the email was
                // not sent.
                _logger.LogError(e, "Gửi email lỗi");
                throw;
            }
            finally
            {
                // Save runs after both a successful send and a failed one.
                mailMessage.Save();
            }
        }
    }
}
