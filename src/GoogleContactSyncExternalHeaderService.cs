/*
 * Loads a Google account's contact headers through the contact API service, continuing from the
 * sync token in the original header info, and keys the converted headers by Id. If the token is
 * rejected, it reloads everything without a token. The response's new token is stored on the
 * updating info for the next sync.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using PELDEBEX.ServerCluster.Module;
using PELDEBEX.ServerCluster.Object;
using PELDEBEX.ServerCluster.Sync.Import;
using PELDEBEX.Utils.Common;

namespace PELDEBEX.ServerCluster.Sync.Google;

#pragma warning disable GCop637

public class
    GoogleContactSyncExternalHeaderService : DefaultSyncExternalHeaderService<string, GoogleContactHeader,
        GoogleContactSyncHeaderInfo>, IGoogleContactSyncExternalHeaderService
{
    private readonly IGoogleContactApiService _googleContactApiService;

    public GoogleContactSyncExternalHeaderService(IGoogleContactApiService googleContactApiService,
        IDateTime dateTime) : base(dateTime)
    {
        _googleContactApiService = googleContactApiService;
    }

    public override async Task<IDictionary<string, GoogleContactHeader>> LoadAllExternalHeaders(AccountBase account,
        GoogleContactSyncHeaderInfo originalSyncHeaderInfo, GoogleContactSyncHeaderInfo updatingSyncHeaderInfo)
    {
        // Precondition: the account must be a GoogleAccount, or the cast throws.
        var tokenId = ((GoogleAccount)account).Token.Id;
        var nextSyncToken = originalSyncHeaderInfo.NextSyncToken;
#pragma warning disable CA1031
        SyncApiResult<global::Google.Apis.PeopleService.v1.Data.Person> result;
        try
        {
            result = await _googleContactApiService.LoadAllHeaders(tokenId, nextSyncToken);
        }
        catch (global::Google.GoogleApiException e)
        {
            // A Gone status, or a bad request whose message starts with the looked-up prefix,
            // means the token is unusable; any other API error is rethrown.
            if ((e.HttpStatusCode == HttpStatusCode.BadRequest &&
                 e.Error.Message.StartsWith(I18nI.tcC7mHb4yW(6192))) ||
                e.HttpStatusCode == HttpStatusCode.Gone)
            {
                result = await _googleContactApiService.LoadAllHeaders(tokenId, null);
                originalSyncHeaderInfo.NextSyncToken = null;
            }
            else
            {
                throw;
            }
        }
#pragma warning restore CA1031

        var internalHeaders = result.Data.Select(e
            => e.ToGoogleContactHeader(m_dateTime)).ToList();
        updatingSyncHeaderInfo.NextSyncToken = result.NextSyncToken;
        // ToDictionary throws if two converted headers share an Id.
        return internalHeaders.ToDictionary(e => e.Id);
    }

    /// <summary>
    /// A null header, or null email addresses, yields an empty list.
    /// </summary>
    public override IList<string> GetDistinctions(GoogleContactHeader externalHeader)
        => externalHeader?.EmailAddresses ?? [];
}
