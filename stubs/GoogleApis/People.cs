// Stands in for the Google client library Google.Apis.PeopleService.v1 (not served): only what the module uses.
using System;
using System.Collections.Generic;
using Google.Apis.Services;
using Google.Apis.StandIn;
using Google.Apis.Util;
using Newtonsoft.Json;

namespace Google.Apis.PeopleService.v1
{
    public class PeopleServiceService : StandInService
    {
        public PeopleServiceService(Initializer initializer) : base(initializer)
        {
            People = new PeopleResource(this);
            ContactGroups = new ContactGroupsResource(this);
        }

        protected override string DefaultRoot => "https://people.googleapis.com/";
        public override string Name => "people";
        public override string BasePath => "";
        public virtual PeopleResource People { get; }
        public virtual ContactGroupsResource ContactGroups { get; }
    }

    /// <summary>A request on one resource: v1/{+resourceName}...</summary>
    public class ResourceRequest<T> : StandInRequest<T>
    {
        public ResourceRequest(IClientService service, string method, string resourceName, string suffix, object body = null)
            : base(service, method, "v1/{+resourceName}" + suffix, body) => ResourceName = resourceName;

        [RequestParameter("resourceName", RequestParameterType.Path)] public virtual string ResourceName { get; }
    }

    public class PeopleResource
    {
        private readonly IClientService service;

        public PeopleResource(IClientService service)
        {
            this.service = service;
            Connections = new ConnectionsResource(service);
        }

        public virtual ConnectionsResource Connections { get; }
        public virtual GetRequest Get(string resourceName) => new GetRequest(service, resourceName);
        public virtual CreateContactRequest CreateContact(Data.Person body) => new CreateContactRequest(service, body);
        public virtual UpdateContactRequest UpdateContact(Data.Person body, string resourceName) => new UpdateContactRequest(service, body, resourceName);
        /// <summary>
        /// Google's library types these three responses: deleteContact gives Empty,
        /// updateContactPhoto gives an UpdateContactPhotoResponse and deleteContactPhoto gives a
        /// DeleteContactPhotoResponse, the last two each holding the person; here all three are
        /// typed as string.
        /// </summary>
        public virtual ResourceRequest<string> DeleteContact(string resourceName) => new ResourceRequest<string>(service, "DELETE", resourceName, ":deleteContact");
        public virtual ResourceRequest<string> UpdateContactPhoto(Data.UpdateContactPhotoRequest body, string resourceName) => new ResourceRequest<string>(service, "PATCH", resourceName, ":updateContactPhoto", body);
        public virtual ResourceRequest<string> DeleteContactPhoto(string resourceName) => new ResourceRequest<string>(service, "DELETE", resourceName, ":deleteContactPhoto");

        /// <summary>
        /// Google's GetRequest also takes personFields and sources, which this stub has no property
        /// for.
        /// </summary>
        public class GetRequest : ResourceRequest<Data.Person>
        {
            public GetRequest(IClientService service, string resourceName) : base(service, "GET", resourceName, "") { }

            [RequestParameter("requestMask.includeField", RequestParameterType.Query)] public virtual object RequestMaskIncludeField { get; set; }
        }

        public class CreateContactRequest : StandInRequest<Data.Person>
        {
            public CreateContactRequest(IClientService service, Data.Person body) : base(service, "POST", "v1/people:createContact", body) { }
        }

        public class UpdateContactRequest : ResourceRequest<Data.Person>
        {
            public UpdateContactRequest(IClientService service, Data.Person body, string resourceName) : base(service, "PATCH", resourceName, ":updateContact", body) { }

            [RequestParameter("updatePersonFields", RequestParameterType.Query)] public virtual object UpdatePersonFields { get; set; }
        }

        public class ConnectionsResource
        {
            private readonly IClientService service;
            public ConnectionsResource(IClientService service) => this.service = service;

            public virtual ListRequest List(string resourceName) => new ListRequest(service, resourceName);

            /// <summary>
            /// Google's connections ListRequest also takes personFields, sortOrder and sources.
            /// </summary>
            public class ListRequest : ResourceRequest<Data.ListConnectionsResponse>
            {
                public ListRequest(IClientService service, string resourceName) : base(service, "GET", resourceName, "/connections") { }

                [RequestParameter("pageSize", RequestParameterType.Query)] public virtual int? PageSize { get; set; }
                [RequestParameter("requestSyncToken", RequestParameterType.Query)] public virtual bool? RequestSyncToken { get; set; }
                [RequestParameter("requestMask.includeField", RequestParameterType.Query)] public virtual object RequestMaskIncludeField { get; set; }
                [RequestParameter("syncToken", RequestParameterType.Query)] public virtual string SyncToken { get; set; }
                [RequestParameter("pageToken", RequestParameterType.Query)] public virtual string PageToken { get; set; }
            }
        }
    }

    public class ContactGroupsResource
    {
        private readonly IClientService service;
        public ContactGroupsResource(IClientService service) => this.service = service;

        public virtual ListRequest List() => new ListRequest(service);
        public virtual CreateRequest Create(Data.CreateContactGroupRequest body) => new CreateRequest(service, body);

        /// <summary>
        /// Google's contactGroups ListRequest also takes syncToken.
        /// </summary>
        public class ListRequest : StandInRequest<Data.ListContactGroupsResponse>
        {
            public ListRequest(IClientService service) : base(service, "GET", "v1/contactGroups") { }

            [RequestParameter("pageSize", RequestParameterType.Query)] public virtual int? PageSize { get; set; }
            [RequestParameter("pageToken", RequestParameterType.Query)] public virtual string PageToken { get; set; }
            [RequestParameter("groupFields", RequestParameterType.Query)] public virtual object GroupFields { get; set; }
        }

        public class CreateRequest : StandInRequest<Data.ContactGroup>
        {
            public CreateRequest(IClientService service, Data.CreateContactGroupRequest body) : base(service, "POST", "v1/contactGroups", body) { }
        }
    }
}

namespace Google.Apis.PeopleService.v1.Data
{
    /// <summary>
    /// Google's Person also has etag and fields such as nicknames, relations and events, which this
    /// class does not hold.
    /// </summary>
    public class Person : Schema
    {
        [JsonProperty("resourceName")] public virtual string ResourceName { get; set; }
        [JsonProperty("metadata")] public virtual PersonMetadata Metadata { get; set; }
        [JsonProperty("names")] public virtual IList<Name> Names { get; set; }
        [JsonProperty("emailAddresses")] public virtual IList<EmailAddress> EmailAddresses { get; set; }
        [JsonProperty("phoneNumbers")] public virtual IList<PhoneNumber> PhoneNumbers { get; set; }
        [JsonProperty("addresses")] public virtual IList<Address> Addresses { get; set; }
        [JsonProperty("organizations")] public virtual IList<Organization> Organizations { get; set; }
        [JsonProperty("biographies")] public virtual IList<Biography> Biographies { get; set; }
        [JsonProperty("birthdays")] public virtual IList<Birthday> Birthdays { get; set; }
        [JsonProperty("urls")] public virtual IList<Url> Urls { get; set; }
        [JsonProperty("photos")] public virtual IList<Photo> Photos { get; set; }
        [JsonProperty("memberships")] public virtual IList<Membership> Memberships { get; set; }
    }

    public class PersonMetadata : Schema
    {
        [JsonProperty("sources")] public virtual IList<Source> Sources { get; set; }
        [JsonProperty("deleted")] public virtual bool? Deleted { get; set; }
    }

    public class Source : Schema
    {
        [JsonProperty("updateTime")] public virtual DateTime? UpdateTime { get; set; }
    }

    public class FieldMetadata : Schema
    {
        [JsonProperty("primary")] public virtual bool? Primary { get; set; }
    }

    public class Name : Schema
    {
        [JsonProperty("metadata")] public virtual FieldMetadata Metadata { get; set; }
        [JsonProperty("displayName")] public virtual string DisplayName { get; set; }
        [JsonProperty("givenName")] public virtual string GivenName { get; set; }
        [JsonProperty("familyName")] public virtual string FamilyName { get; set; }
        [JsonProperty("middleName")] public virtual string MiddleName { get; set; }
        [JsonProperty("honorificPrefix")] public virtual string HonorificPrefix { get; set; }
    }

    public class EmailAddress : Schema
    {
        [JsonProperty("metadata")] public virtual FieldMetadata Metadata { get; set; }
        [JsonProperty("value")] public virtual string Value { get; set; }
        [JsonProperty("type")] public virtual string Type { get; set; }
    }

    public class PhoneNumber : Schema
    {
        [JsonProperty("metadata")] public virtual FieldMetadata Metadata { get; set; }
        [JsonProperty("value")] public virtual string Value { get; set; }
        [JsonProperty("type")] public virtual string Type { get; set; }
    }

    public class Address : Schema
    {
        [JsonProperty("metadata")] public virtual FieldMetadata Metadata { get; set; }
        [JsonProperty("type")] public virtual string Type { get; set; }
        [JsonProperty("country")] public virtual string Country { get; set; }
        [JsonProperty("countryCode")] public virtual string CountryCode { get; set; }
        [JsonProperty("region")] public virtual string Region { get; set; }
        [JsonProperty("city")] public virtual string City { get; set; }
        [JsonProperty("streetAddress")] public virtual string StreetAddress { get; set; }
        [JsonProperty("extendedAddress")] public virtual string ExtendedAddress { get; set; }
        [JsonProperty("poBox")] public virtual string PoBox { get; set; }
        [JsonProperty("postalCode")] public virtual string PostalCode { get; set; }
    }

    public class Organization : Schema
    {
        [JsonProperty("metadata")] public virtual FieldMetadata Metadata { get; set; }
        [JsonProperty("name")] public virtual string Name { get; set; }
        [JsonProperty("title")] public virtual string Title { get; set; }
    }

    /// <summary>
    /// Google's Biography also has metadata and contentType.
    /// </summary>
    public class Biography : Schema
    {
        [JsonProperty("value")] public virtual string Value { get; set; }
    }

    public class Birthday : Schema
    {
        [JsonProperty("date")] public virtual Date Date { get; set; }
    }

    public class Date : Schema
    {
        [JsonProperty("year")] public virtual int? Year { get; set; }
        [JsonProperty("month")] public virtual int? Month { get; set; }
        [JsonProperty("day")] public virtual int? Day { get; set; }
    }

    /// <summary>
    /// Google's Url also has metadata and formattedType.
    /// </summary>
    public class Url : Schema
    {
        [JsonProperty("type")] public virtual string Type { get; set; }
        [JsonProperty("value")] public virtual string Value { get; set; }
    }

    public class Photo : Schema
    {
        [JsonProperty("metadata")] public virtual FieldMetadata Metadata { get; set; }
        [JsonProperty("url")] public virtual string Url { get; set; }
        [JsonProperty("default")] public virtual bool? Default__ { get; set; }
    }

    public class Membership : Schema
    {
        [JsonProperty("contactGroupMembership")] public virtual ContactGroupMembership ContactGroupMembership { get; set; }
    }

    public class ContactGroupMembership : Schema
    {
        [JsonProperty("contactGroupResourceName")] public virtual string ContactGroupResourceName { get; set; }
    }

    public class ContactGroup : Schema
    {
        [JsonProperty("resourceName")] public virtual string ResourceName { get; set; }
        [JsonProperty("name")] public virtual string Name { get; set; }
        [JsonProperty("groupType")] public virtual string GroupType { get; set; }
    }

    public class CreateContactGroupRequest : Schema
    {
        [JsonProperty("contactGroup")] public virtual ContactGroup ContactGroup { get; set; }
    }

    public class UpdateContactPhotoRequest : Schema
    {
        [JsonProperty("photoBytes")] public virtual string PhotoBytes { get; set; }
    }

    public class ListConnectionsResponse : Schema
    {
        [JsonProperty("connections")] public virtual IList<Person> Connections { get; set; }
        [JsonProperty("nextPageToken")] public virtual string NextPageToken { get; set; }
        [JsonProperty("nextSyncToken")] public virtual string NextSyncToken { get; set; }
    }

    public class ListContactGroupsResponse : Schema
    {
        [JsonProperty("contactGroups")] public virtual IList<ContactGroup> ContactGroups { get; set; }
        [JsonProperty("nextPageToken")] public virtual string NextPageToken { get; set; }
    }
}
