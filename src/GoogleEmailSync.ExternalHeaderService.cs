using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Google.Apis.Gmail.v1.Data;
using Microsoft.Extensions.Logging;
using PELDEBEX.ServerCluster.Module;
using PELDEBEX.ServerCluster.Sync.Import;
using PELDEBEX.Utils.Common;

namespace PELDEBEX.ServerCluster.Sync.Google
{
    public class GoogleEmailSyncExternalHeaderService :
        DefaultSyncExternalHeaderService<string, GoogleEmailHeader, GoogleEmailSyncHeaderInfo>,
        IGoogleEmailSyncExternalHeaderService
    {
        private static readonly ILogger FLogger = AppLogger.CreateLogger(MethodBase.GetCurrentMethod()?.DeclaringType);

        private readonly IGoogleEmailApiService _googleEmailApiService;

        public GoogleEmailSyncExternalHeaderService(IGoogleEmailApiService googleEmailApiService,
            IDateTime dateTime) : base(dateTime)
        {
            _googleEmailApiService = googleEmailApiService;
        }

        /// <summary>
        /// Builds the mailbox-side header set for one sync pass; reads state from the original info
        /// and records the new state only on the updating info.
        /// </summary>
        public override async Task<IDictionary<string, GoogleEmailHeader>> LoadAllExternalHeaders(AccountBase account,
            GoogleEmailSyncHeaderInfo originalSyncHeaderInfo,
            GoogleEmailSyncHeaderInfo updatingSyncHeaderInfo)
        {
            var googleAccount = (GoogleAccount) account;
            var tokenId = googleAccount.Token.Id;
            var syncAfter = googleAccount.Config.EmailSyncConfig.SyncAfter;

            // Any change of the configured start date forces a query by date, even when a history
            // id is stored.
            var isByDateQuery = syncAfter != originalSyncHeaderInfo.SyncAfter;

            // Duplicate folder ids collapse in the set, so only the set of selected labels counts,
            // not their order or repeats.
            var selectedLabelIds = googleAccount.Config.EmailSyncFolders.Select(f => f.Id).ToHashSet();
            // A missing stored label set counts as empty, so the first sync with any folder
            // selected clears the history id.
            if (!selectedLabelIds.SetEquals(originalSyncHeaderInfo.LabelIds ?? new HashSet<string>()))
            {
                // Accurate changes in a label are not being stored in the database
                // so in a change in labels triggers a complete new sync
                updatingSyncHeaderInfo.LabelIds = selectedLabelIds;
                originalSyncHeaderInfo.HistoryId = null;
            }

            // Stays false only when the history query succeeded; every other path falls back to
            // the date query below.
            var retryQueryByDate = false;
            GmailSyncApiResult emailHeaders = null;

            // Only do a query by History Id in case the history Id is set.
            // It is not set because there was no sync before or it was a query by date
            if (originalSyncHeaderInfo.HistoryId is not null && !isByDateQuery)
            {
                try
                {
                    emailHeaders =
                        await _googleEmailApiService.LoadAllNewHeaders(tokenId, originalSyncHeaderInfo.HistoryId);
                }
                catch (GoogleApiHistoryIdNotFoundException e)
                {
                    FLogger.LogWarning(e, FCommonLoggerMessages.RetryQueryByDate);
                    retryQueryByDate = true;

                    // If query by History Id is not possible (resulting HistoryId is out of range)
                    // set it to null again
                    // so that next download is no query by History Id,
                    // but query by date
                    originalSyncHeaderInfo.HistoryId = null;
                }
            }
            else
            {
                retryQueryByDate = true;
            }

            // Runs after the history attempt, so a failed history query still yields a full result
            // in the same pass.
            if (retryQueryByDate)
            {
                // Query by date
                emailHeaders = await _googleEmailApiService.LoadAllHeaders(tokenId, syncAfter);
            }

            // Messages without labels, or with none of the selected labels, are dropped; a
            // repeated message id would make ToDictionary throw.
            var emailHeaderDictionary = emailHeaders.Messages
                .Where(m => m.LabelIds?.Any(l => selectedLabelIds.Contains(l)) ?? false).Select(m => m.ToEmailHeader()).ToDictionary(m => m.Id);

            // Once query is done, set up history Id in the updatingSyncHeaderInfo Object
            // so that it is saved to server
            updatingSyncHeaderInfo.HistoryId = emailHeaders.HistoryId;
            // Storing the current start date lets the next pass see no date change and use the
            // history id.
            updatingSyncHeaderInfo.SyncAfter = syncAfter;
            return emailHeaderDictionary;
        }
    }
}
