/*
 * Reads Gmail messages for a stored Google token and sends mail through it, creating a Gmail
 * client per call and disposing it at the end. Both sync methods first gather message ids, either
 * by listing messages newer than a time or by walking history records of added messages. They then
 * pass those ids to a shared loader that fetches them in batches and retries failures. Each sync
 * result pairs the loaded messages with a history id for a later incremental sync.
 */
using Google;
using Google.Apis.Gmail.v1;
using Google.Apis.Gmail.v1.Data;
using Google.Apis.Requests;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PELDEBEX.Utils.Common;

namespace PELDEBEX.ServerCluster.Sync.Google;

public class GoogleEmailApiService : GoogleApiService, IGoogleEmailApiService
{
    public GoogleEmailApiService(IGoogleAccountTokenProviderFactory googleAccountTokenProviderFactory, IGoogleAuthInfoService googleAuthInfoService) : base(googleAccountTokenProviderFactory, googleAuthInfoService)
    {
    }

    /// <summary>
    /// Raw format returns the full encoded message rather than its parsed parts.
    /// </summary>
    public async Task<Message> Get(Guid googleTokenId, string id)
    {
        using var gmailService = await CreateGmailService(googleTokenId);

        var request = gmailService.Users.Messages.Get(Me, id);
        request.Format = UsersResource.MessagesResource.GetRequest.FormatEnum.Raw;

        return await request.ExecuteAsync();
    }

    public async Task<GmailSyncApiResult> LoadAllHeaders(Guid googleTokenId, DateTime after)
    {
        using var gmailService = await CreateGmailService(googleTokenId);
        // The date is read as UTC; for example 1970-01-01 00:01:40 gives 100 and the query
        // after:100.
        var afterUnixSeconds = new DateTimeOffset(after, TimeSpan.Zero).ToUnixTimeSeconds();

        var messageIds = new List<string>();
        ulong? historyId = null;
        string? pageToken = null;

        // collect all web ids that we want to sync.
        do
        {
            var request = gmailService.Users.Messages.List(Me);
            // Only ids and the page token are requested, since full messages are fetched later in
            // batches.
            request.Fields = "Messages/Id,NextPageToken";
            request.Q = $"after:{afterUnixSeconds}";
            request.IncludeSpamTrash = true;
            request.MaxResults = 500;
            request.PageToken = pageToken;
            var messageListResponse = await request.ExecuteAsync();

            // A page with no matches can leave Messages null, so it counts as empty.
            foreach (var message in messageListResponse.Messages ?? new List<Message>())
            {
                messageIds.Add(message.Id);
            }

            // Paging stops once the token is null, empty or whitespace.
            pageToken = messageListResponse.NextPageToken;
        } while (!string.IsNullOrWhiteSpace(pageToken));

        var messages = await LoadAllHeaders(gmailService, messageIds);

        // the history id is not part of the response so we need to load the first message to get the history id.
        var firstMessageId = messages.Select(x => x.Id).FirstOrDefault();
        // With no loaded message, the history id stays null in the result.
        if (firstMessageId is not null)
        {
            var getRequest = gmailService.Users.Messages.Get(Me, firstMessageId);
            getRequest.Fields = "HistoryId";
            var firstMessage = await getRequest.ExecuteAsync();
            historyId = firstMessage.HistoryId;
        }

        return new(messages, historyId);
    }

    /// <summary>
    /// Loads every id, adding each retry round's successes to one list. For example, 10 of 100 ids
    /// fail with non-404 errors and are retried. If 4 still fail, those 4 are retried again, and if
    /// all 4 fail once more the method throws, naming them.
    /// </summary>
    private async Task<IList<Message>> LoadAllHeaders(GmailService gmailService, IList<string> messageIds)
    {
        var (messages, failedMessageIds) = await LoadHeaders(gmailService, messageIds);

        // Retries repeat while each one gets further with the non-404 failures; one that gets
        // none further throws, so the sync pass fails and the next pass tries again.
        while (failedMessageIds.Count > 0)
        {
            var (retriedMessages, stillFailedMessageIds) = await LoadHeaders(gmailService, failedMessageIds);
            if (stillFailedMessageIds.Count == failedMessageIds.Count)
                throw new ApplicationException("unable to load messages " + string.Join(", ", stillFailedMessageIds));
            messages.AddRange(retriedMessages);
            failedMessageIds = stillFailedMessageIds;
        }

        return messages;
    }

    /// <summary>
    /// Ids go out in groups of 25, one batch request per group, with a 300 ms pause after each
    /// batch; 60 ids make batches of 25, 25 and 10. The callbacks fill the two lists returned here.
    /// </summary>
    private async Task<(IList<Message> Messages, IList<string> FailedMessageIds)> LoadHeaders(GmailService gmailService, IList<string> messageIds)
    {
        IList<Message> messages = new List<Message>();
        IList<string> failedMessageIds = new List<string>();

        // we can perform 25 requests in a batch request.
        var messageIdCollections = messageIds.Split(25);

        foreach (var messageIdCollection in messageIdCollections)
        {
            var batchRequest = new BatchRequest(gmailService);

            foreach (var messageId in messageIdCollection)
            {
                var id = messageId;
                var request = gmailService.Users.Messages.Get(Me, messageId);
                request.Fields = "Id,HistoryId,InternalDate,ThreadId,LabelIds,Snippet,SizeEstimate,Raw,Payload";
                batchRequest.Queue<Message>(request, (content, error, index, message) =>
                {
                    if (error is not null)
                    {
                        // A 404 is only logged, so a message missing on the server is dropped
                        // instead of retried.
                        if (error.Code != 404)
                        {
                            failedMessageIds.Add(messageId);
                        }

                        m_logger.LogWarning("unable to load message {id}. {error}", id, error);

                        return;
                    }

                    messages.Add(content);
                });
            }
            
            await batchRequest.ExecuteAsync();
            await Task.Delay(300);
        }

        return (messages, failedMessageIds);
    }

    /// <summary>
    /// Walks MessageAdded history since startHistoryId, 500 records per page, then loads those
    /// messages through the batch loader. The returned history id comes from the final page, the
    /// one without a next page token; with three pages it is read from the third response.
    /// </summary>
    public async Task<GmailSyncApiResult> LoadAllNewHeaders(Guid googleTokenId, ulong? startHistoryId)
    {
        using var gmailService = await CreateGmailService(googleTokenId);

        var messageIds = new List<string>();
        ulong? historyId = null;
        string? pageToken = null;

        // collect all web ids that we want to sync.
        do
        {
            try
            {
                var request = gmailService.Users.History.List(Me);
                request.Fields = "HistoryId,History/MessagesAdded/Message/Id,NextPageToken";
                request.HistoryTypes = UsersResource.HistoryResource.ListRequest.HistoryTypesEnum.MessageAdded;
                request.MaxResults = 500;
                request.PageToken = pageToken;
                request.StartHistoryId = startHistoryId;
                var historyListResponse = await request.ExecuteAsync();

                var addedMessages = (historyListResponse.History ?? new List<History>())
                    .SelectMany(x => x.MessagesAdded).Select(x => x.Message);

                foreach (var message in addedMessages)
                {
                    messageIds.Add(message.Id);
                }

                pageToken = historyListResponse.NextPageToken;

                if (pageToken is null)
                {
                    historyId = historyListResponse.HistoryId;
                    break;
                }
            }
            catch (GoogleApiException ex)
            {
                // A 404 means the server does not know the start history id, so it becomes
                // GoogleApiHistoryIdNotFoundException, which callers can catch on its own; other
                // API errors are rethrown unchanged.
                if (ex.Error.Code == 404)
                {
                    throw new GoogleApiHistoryIdNotFoundException("Id does not exist");
                }

                throw;
            }
        } while (true);

        var messages = await LoadAllHeaders(gmailService, messageIds);

        return new(messages, historyId);
    }

    /// <summary>
    /// Sends the message through a client built for the token and finishes once the send request
    /// completes.
    /// </summary>
    public async Task SendEmail(Guid googleTokenId, Message message)
    {
        using var gmailService = await CreateGmailService(googleTokenId);
        await gmailService.Users.Messages.Send(message, Me).ExecuteAsync();
    }
}
