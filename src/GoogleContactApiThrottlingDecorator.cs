/*
 * Wraps another contact API service and makes every call wait on a throttling service before
 * forwarding the same arguments and returning the inner result unchanged. Each of the ten
 * operations first awaits Throttle with the caller's token id and a fixed 700 ms span, then awaits
 * the wrapped service. The only state shared across calls is the throttling service, so any
 * spacing or limiting comes from how it treats repeated calls under one key.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Google.Apis.PeopleService.v1;
using Google.Apis.PeopleService.v1.Data;
using PELDEBEX.Utils.Common;

namespace PELDEBEX.ServerCluster.Sync.Google
{
    /// <summary>
    /// A Google Contact API Service layer implementation that performs throttling for all operations.
    /// </summary>
    /// <remarks>
    /// Note: this is an example of using the decorator pattern to add cross-cutting functionality to your objects.
    /// </remarks>
    public class GoogleContactApiThrottlingDecorator :IGoogleContactApiService
    {
        /// <summary>
        /// The wrapped service that does the real work; every method here forwards to it after
        /// throttling.
        /// </summary>
        private IGoogleContactApiService _decoratedGoogleContactApiService;
        /// <summary>
        /// Keyed by Guid, and every method passes googleTokenId as the key, so calls are grouped
        /// per token rather than per operation type.
        /// </summary>
        private IThrottlingService<Guid> _throttlingService;

        /// <summary>
        /// How much time between each call
        /// </summary>
        private readonly TimeSpan _throttleTimespan;

        public GoogleContactApiThrottlingDecorator(IGoogleContactApiService decoratedGoogleContactApiService, IThrottlingService<Guid> throttlingService)
        {
            _decoratedGoogleContactApiService = decoratedGoogleContactApiService;
            _throttlingService = throttlingService;

            // One fixed span is used for all operations; it cannot be changed through the
            // constructor.
            _throttleTimespan = TimeSpan.FromMilliseconds(700);
        }

        public async Task<Person> Get(Guid googleTokenId, string personId)
        {
            // Throttle is awaited before the inner call starts, so if it throws, the wrapped Get
            // never runs.
            await _throttlingService.Throttle(googleTokenId, _throttleTimespan);

            return await _decoratedGoogleContactApiService.Get(googleTokenId, personId);
        }

        public async Task<Person> Save(Guid googleTokenId, Person person)
        {
            await _throttlingService.Throttle(googleTokenId, _throttleTimespan);

            return await _decoratedGoogleContactApiService.Save(googleTokenId, person);
        }

        public async Task<Person> Update(Guid googleTokenId, Person person)
        {
            await _throttlingService.Throttle(googleTokenId, _throttleTimespan);

            return await _decoratedGoogleContactApiService.Update(googleTokenId, person);
        }

        public async Task Delete(Guid googleTokenId, string personId)
        {
            await _throttlingService.Throttle(googleTokenId, _throttleTimespan);

            await _decoratedGoogleContactApiService.Delete(googleTokenId, personId);
        }

        /// <summary>
        /// The sync token, including its null default, goes through unchanged; paging or sync logic
        /// stays in the wrapped service.
        /// </summary>
        public async Task<SyncApiResult<Person>> LoadAllHeaders(Guid googleTokenId, string syncToken = null)
        {
            await _throttlingService.Throttle(googleTokenId, _throttleTimespan);

            return await _decoratedGoogleContactApiService.LoadAllHeaders(googleTokenId, syncToken);
        }

        public async Task<IList<ContactGroup>> LoadAllGroups(Guid googleTokenId)
        {
            await _throttlingService.Throttle(googleTokenId, _throttleTimespan);

            return await _decoratedGoogleContactApiService.LoadAllGroups(googleTokenId);
        }

        public async Task<ContactGroup> GetOrCreateJalneLixGroup(Guid googleTokenId)
        {
            await _throttlingService.Throttle(googleTokenId, _throttleTimespan);

            return await _decoratedGoogleContactApiService.GetOrCreateJalneLixGroup(googleTokenId);
        }

        /// <summary>
        /// Photo calls are throttled separately, so saving a contact and then updating its photo
        /// costs two throttle waits under the same token.
        /// </summary>
        public async Task<byte[]> GetPhoto(Guid googleTokenId, Person person)
        {
            await _throttlingService.Throttle(googleTokenId, _throttleTimespan);

            return await _decoratedGoogleContactApiService.GetPhoto(googleTokenId, person);
        }

        public async Task UpdatePhoto(Guid googleTokenId, string personId, byte[] photoBytes)
        {
            await _throttlingService.Throttle(googleTokenId, _throttleTimespan);

            await _decoratedGoogleContactApiService.UpdatePhoto(googleTokenId, personId, photoBytes);
        }

        /// <summary>
        /// Same pattern as the other methods: a throttle wait under the token id, then a straight
        /// forward with no result.
        /// </summary>
        public async Task DeletePhoto(Guid googleTokenId, string personId)
        {
            await _throttlingService.Throttle(googleTokenId, _throttleTimespan);

            await _decoratedGoogleContactApiService.DeletePhoto(googleTokenId, personId);
        }
    }
}
