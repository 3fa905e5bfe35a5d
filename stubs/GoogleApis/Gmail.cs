// Stands in for the Google client library Google.Apis.Gmail.v1 (not served): only what the module uses.
using System.Collections.Generic;
using Google.Apis.Services;
using Google.Apis.StandIn;
using Google.Apis.Util;
using Newtonsoft.Json;

namespace Google.Apis.Gmail.v1
{
    public class GmailService : StandInService
    {
        public GmailService(Initializer initializer) : base(initializer) => Users = new UsersResource(this);

        protected override string DefaultRoot => "https://gmail.googleapis.com/";
        public override string Name => "gmail";
        public override string BasePath => "";
        public override string BatchPath => "batch/gmail/v1";
        public virtual UsersResource Users { get; }
    }

    /// <summary>A request on one mailbox: gmail/v1/users/{userId}/...</summary>
    public class UserRequest<T> : StandInRequest<T>
    {
        public UserRequest(IClientService service, string method, string userId, string path, object body = null)
            : base(service, method, "gmail/v1/users/{userId}/" + path, body) => UserId = userId;

        [RequestParameter("userId", RequestParameterType.Path)] public virtual string UserId { get; }
    }

    public class UsersResource
    {
        private readonly IClientService service;

        public UsersResource(IClientService service)
        {
            this.service = service;
            Messages = new MessagesResource(service);
            History = new HistoryResource(service);
            Labels = new LabelsResource(service);
        }

        public virtual MessagesResource Messages { get; }
        public virtual HistoryResource History { get; }
        public virtual LabelsResource Labels { get; }
        /// <summary>
        /// Google's library returns a WatchRequest whose response is a WatchResponse with historyId
        /// and expiration; here the response is typed as string.
        /// </summary>
        public virtual UserRequest<string> Watch(Data.WatchRequest body, string userId) => new UserRequest<string>(service, "POST", userId, "watch", body);
        public virtual UserRequest<string> Stop(string userId) => new UserRequest<string>(service, "POST", userId, "stop");

        public class MessagesResource
        {
            private readonly IClientService service;
            public MessagesResource(IClientService service) => this.service = service;

            public virtual GetRequest Get(string userId, string id) => new GetRequest(service, userId, id);
            public virtual ListRequest List(string userId) => new ListRequest(service, userId);
            public virtual UserRequest<Data.Message> Send(Data.Message body, string userId) => new UserRequest<Data.Message>(service, "POST", userId, "messages/send", body);

            public class GetRequest : UserRequest<Data.Message>
            {
                public GetRequest(IClientService service, string userId, string id) : base(service, "GET", userId, "messages/{id}") => Id = id;

                [RequestParameter("id", RequestParameterType.Path)] public virtual string Id { get; }
                [RequestParameter("format", RequestParameterType.Query)] public virtual FormatEnum? Format { get; set; }

                /// <summary>
                /// Google's FormatEnum also has Minimal and Metadata.
                /// </summary>
                public enum FormatEnum
                {
                    [StringValue("full")] Full,
                    [StringValue("raw")] Raw,
                }
            }

            public class ListRequest : UserRequest<Data.ListMessagesResponse>
            {
                public ListRequest(IClientService service, string userId) : base(service, "GET", userId, "messages") { }

                [RequestParameter("q", RequestParameterType.Query)] public virtual string Q { get; set; }
                [RequestParameter("includeSpamTrash", RequestParameterType.Query)] public virtual bool? IncludeSpamTrash { get; set; }
                [RequestParameter("maxResults", RequestParameterType.Query)] public virtual long? MaxResults { get; set; }
                [RequestParameter("pageToken", RequestParameterType.Query)] public virtual string PageToken { get; set; }
            }
        }

        public class HistoryResource
        {
            private readonly IClientService service;
            public HistoryResource(IClientService service) => this.service = service;

            public virtual ListRequest List(string userId) => new ListRequest(service, userId);

            public class ListRequest : UserRequest<Data.ListHistoryResponse>
            {
                public ListRequest(IClientService service, string userId) : base(service, "GET", userId, "history") { }

                [RequestParameter("historyTypes", RequestParameterType.Query)] public virtual HistoryTypesEnum? HistoryTypes { get; set; }
                [RequestParameter("maxResults", RequestParameterType.Query)] public virtual long? MaxResults { get; set; }
                [RequestParameter("pageToken", RequestParameterType.Query)] public virtual string PageToken { get; set; }
                [RequestParameter("startHistoryId", RequestParameterType.Query)] public virtual ulong? StartHistoryId { get; set; }

                /// <summary>
                /// Google's enum also has MessageDeleted, LabelAdded and LabelRemoved.
                /// </summary>
                public enum HistoryTypesEnum
                {
                    [StringValue("messageAdded")] MessageAdded,
                }
            }
        }

        public class LabelsResource
        {
            private readonly IClientService service;
            public LabelsResource(IClientService service) => this.service = service;

            public virtual UserRequest<Data.ListLabelsResponse> List(string userId) => new UserRequest<Data.ListLabelsResponse>(service, "GET", userId, "labels");
            public virtual GetRequest Get(string userId, string id) => new GetRequest(service, userId, id);

            public class GetRequest : UserRequest<Data.Label>
            {
                public GetRequest(IClientService service, string userId, string id) : base(service, "GET", userId, "labels/{id}") => Id = id;

                [RequestParameter("id", RequestParameterType.Path)] public virtual string Id { get; }
            }
        }
    }
}

namespace Google.Apis.Gmail.v1.Data
{
    /// <summary>
    /// Google's Message also has threadId, snippet, payload and sizeEstimate, which this class does
    /// not hold.
    /// </summary>
    public class Message : Schema
    {
        [JsonProperty("id")] public virtual string Id { get; set; }
        [JsonProperty("historyId")] public virtual ulong? HistoryId { get; set; }
        [JsonProperty("internalDate")] public virtual long? InternalDate { get; set; }
        [JsonProperty("labelIds")] public virtual IList<string> LabelIds { get; set; }
        [JsonProperty("raw")] public virtual string Raw { get; set; }
    }

    public class ListMessagesResponse : Schema
    {
        [JsonProperty("messages")] public virtual IList<Message> Messages { get; set; }
        [JsonProperty("nextPageToken")] public virtual string NextPageToken { get; set; }
    }

    /// <summary>
    /// Google's History also has id, messages, messagesDeleted, labelsAdded and labelsRemoved; this
    /// class holds only messagesAdded.
    /// </summary>
    public class History : Schema
    {
        [JsonProperty("messagesAdded")] public virtual IList<HistoryMessageAdded> MessagesAdded { get; set; }
    }

    public class HistoryMessageAdded : Schema
    {
        [JsonProperty("message")] public virtual Message Message { get; set; }
    }

    public class ListHistoryResponse : Schema
    {
        [JsonProperty("history")] public virtual IList<History> History { get; set; }
        [JsonProperty("nextPageToken")] public virtual string NextPageToken { get; set; }
        [JsonProperty("historyId")] public virtual ulong? HistoryId { get; set; }
    }

    public class Label : Schema
    {
        [JsonProperty("id")] public virtual string Id { get; set; }
        [JsonProperty("name")] public virtual string Name { get; set; }
        [JsonProperty("type")] public virtual string Type { get; set; }
    }

    public class ListLabelsResponse : Schema
    {
        [JsonProperty("labels")] public virtual IList<Label> Labels { get; set; }
    }

    public class WatchRequest : Schema
    {
        [JsonProperty("topicName")] public virtual string TopicName { get; set; }
        [JsonProperty("labelIds")] public virtual IList<string> LabelIds { get; set; }
    }
}
