/*
 * Keeps one Google subscription record of type T per account. Initialize loads the stored record
 * and then hooks the account-changed event. Each Run passes the current record to Subscribe and
 * keeps what comes back. An update to this same account calls OnAccountChanged with the new
 * refresh token and clears the record. One semaphore guards the record across these three paths,
 * and derived classes supply the key, subscribe and unsubscribe steps.
 */
using Microsoft.Extensions.Logging;
using PELDEBEX.Utils.Common;
using PELDEBEX.ServerCluster.Sync.Import;
using PELDEBEX.ServerCluster.Sync.Integration;
using PELDEBEX.Utils.Json;
using PELDEBEX.ServerCluster.Module;
using PELDEBEX.ServerCluster.Object.Interface;
using PELDEBEX.ServerCluster.Object;

namespace PELDEBEX.ServerCluster.Sync.Google
{
    public abstract class GoogleAccountSubscriptionBaseService<T> : IDefaultAccountComponentService
    {
        protected readonly ILogger m_logger;
        protected readonly GoogleAccount m_googleAccount;
        protected readonly ISyncPersistentService m_syncPersistentService;
        private readonly ISyncAccountEventService m_syncAccountEventService;
        /// <summary>
        /// Null until a stored record loads or Subscribe returns one; this class writes it only
        /// while holding _semaphore.
        /// </summary>
        protected T? m_googleSubscriptionInfo;
        /// <summary>
        /// With a count of one it acts as a lock that can be held across awaits, so loading,
        /// subscribing and token-change handling never overlap.
        /// </summary>
        private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);

        public abstract string Name { get; }

        protected GoogleAccountSubscriptionBaseService(GoogleAccount googleAccount,
            ISyncPersistentService syncPersistentService,
            ISyncAccountEventService syncAccountEventService)
        {
            m_syncAccountEventService = syncAccountEventService;
            // GetCurrentMethod here is this constructor, so the logger's category is this base
            // class, not the derived service.
            m_logger = AppLogger.CreateLogger(System.Reflection.MethodBase.GetCurrentMethod()?.DeclaringType);
            m_googleAccount = googleAccount;
            m_syncPersistentService = syncPersistentService;
        }

        public int Index => 0;

        public bool AutoSync => true;

        public TimeSpan Interval => TimeSpan.FromSeconds(10);

        public async Task Initialize()
        {
            await _semaphore.WaitAsync();
            try
            {
                try
                {
                    m_googleSubscriptionInfo = await GetPersistentInfo();
                }
                catch (Exception ex)
                {
                    m_logger.LogError(ex, "Get Google subscription info error");
                }
            }
            finally
            {
                _semaphore.Release();
            }

            // The handler is hooked after the lock is released and even when loading failed, so
            // token changes are still seen; Dispose unhooks it.
            m_syncAccountEventService.AccountChangedEvent += OnAccountChangedEvent;
        }

        public async Task Run(IExtendProgress<AsyncRequestProgress> progress, CancellationToken token)
        {
            // Cancellation while waiting throws out of Run before the try, so it is not logged.
            await _semaphore.WaitAsync(token);
            try
            {
                try
                {
                    // If Subscribe throws, the field keeps its previous value and the next Run
                    // starts from that again.
                    m_googleSubscriptionInfo = await Subscribe(m_googleSubscriptionInfo);
                }
                catch (Exception ex)
                {
                    m_logger.LogError(ex, "Subscribe to Google Events error");
                }
            }
            finally
            {
                _semaphore.Release();
            }
        }

        public Task Dispose()
        {
            m_syncAccountEventService.AccountChangedEvent -= OnAccountChangedEvent;
            return Task.CompletedTask;
        }

        /// <summary>
        /// async void because it is an event handler; an exception thrown by OnAccountChanged is
        /// caught and logged here, since none may leave it.
        /// </summary>
        private async void OnAccountChangedEvent(object? s, AccountChangedEventArgs e)
        {
            // Only updates to this same Google account, matched by Id, are handled; other
            // accounts, adds and deletes are ignored.
            if (e.Account is GoogleAccount account && e.OperationType == OperationType.Update && account.Id == m_googleAccount.Id)
            {
                await _semaphore.WaitAsync();
                try
                {
                    // The token is read from the account carried by the event, not from the
                    // m_googleAccount captured at construction.
                    var refreshToken = account.Token.RefreshToken;
                    await OnAccountChanged(refreshToken);
                }
                catch (Exception ex)
                {
                    m_logger.LogError(ex, "Unsubscribe from Google Events error");
                }
                finally
                {
                    // Clearing the record makes the next Run subscribe from scratch with the new
                    // token, also after a failed unsubscribe.
                    m_googleSubscriptionInfo = default;
                    _semaphore.Release();
                }
            }
        }

        protected abstract Task<T> Subscribe(T? subscriptionInfo);

        protected abstract string GetSubscriptionKey();

        protected abstract Task OnAccountChanged(string refreshToken);

        private async Task<T?> GetPersistentInfo()
        {
            var key = GetSubscriptionKey();
            var (json, version) = await m_syncPersistentService.GetPersistentData(key);
            // A version of 0 is treated as no stored data, giving default (null) and forcing a
            // fresh subscription.
            var payload = version == 0 ? default : JsonUtils.FromJson<T>(json);
            return payload;
        }

        /// <summary>
        /// A successful call 25 hours ago counts as expired, while one exactly 24 hours ago does
        /// not, because the test is strictly greater than a day.
        /// </summary>
        protected bool IsExpired(GoogleSubscriptionInfo googleSubscriptionInfo)
        {
            if (googleSubscriptionInfo == null)
                return true;

            if (!googleSubscriptionInfo.IsSuccess)
                return true;

            if (DateTime.UtcNow - googleSubscriptionInfo.LastCallDateTime > TimeSpan.FromDays(1))
                return true;

            return false;
        }
      
        /// <summary>
        /// Rereads the stored JSON and version and writes only when the serialized record differs,
        /// passing along the version just read.
        /// </summary>
        protected async Task SaveOrUpdateSubscription(T subscriptionInfo)
        {
            var key = GetSubscriptionKey();
            var (json, version) = await m_syncPersistentService.GetPersistentData(key);
            if (subscriptionInfo.ToJson() != json)
                await m_syncPersistentService.UpdatePersistentData(key, subscriptionInfo.ToJson(), version, false);
        }
    }
}
