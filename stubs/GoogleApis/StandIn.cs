// Stands in for the shared part of the Google client libraries Google.Apis.Calendar.v3, Google.Apis.Gmail.v1
// and Google.Apis.PeopleService.v1 (not served): their services and requests on the served Google.Apis core.
using System.Collections.Generic;
using Google.Apis.Discovery;
using Google.Apis.Requests;
using Google.Apis.Services;
using Google.Apis.Util;
using Newtonsoft.Json;

namespace Google.Apis.StandIn
{
    /// <summary>A client service whose requests go to (Initializer.BaseUri ?? Google's root) + BasePath.</summary>
    public abstract class StandInService : BaseClientService
    {
        protected StandInService(Initializer initializer) : base(initializer) { }

        protected abstract string DefaultRoot { get; }
        public override string BaseUri => (BaseUriOverride ?? DefaultRoot) + BasePath;
        public override string BatchUri => (BaseUriOverride ?? DefaultRoot) + BatchPath;
        public override string BatchPath => "batch";
        public override IList<string> Features => new string[0];
    }

    /// <summary>A request whose parameters are its [RequestParameter] properties.</summary>
    public abstract class StandInRequest<T> : ClientServiceRequest<T>
    {
        private readonly string method, path;
        private readonly object body;

        protected StandInRequest(IClientService service, string method, string path, object body = null) : base(service)
        {
            this.method = method;
            this.path = path;
            this.body = body;
            InitParameters();
        }

        [RequestParameter("fields", RequestParameterType.Query)]
        public virtual string Fields { get; set; }

        public override string MethodName => path;
        public override string HttpMethod => method;
        public override string RestPath => path;
        protected override object GetBody() => body;

        protected override void InitParameters()
        {
            base.InitParameters();
            foreach (var property in GetType().GetProperties())
            {
                var attribute = property.GetCustomAttribute<RequestParameterAttribute>();
                if (attribute == null) continue;
                var isPath = attribute.Type == RequestParameterType.Path;
                RequestParameters[attribute.Name] = new Parameter { Name = attribute.Name, IsRequired = isPath, ParameterType = isPath ? "path" : "query" };
            }
        }
    }

    /// <summary>The e-tag every schema type carries.</summary>
    public abstract class Schema : IDirectResponseSchema
    {
        [JsonProperty("etag")]
        public virtual string ETag { get; set; }
    }
}
