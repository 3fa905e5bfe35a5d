/*
 * Declares how the Google components of one account are built from a GoogleAccount: the calendar
 * and email subscriptions, their JalneLix subscriptions, and the contact, calendar and email
 * refresh services. The JalneLix creators take other services as arguments, so those instances
 * must exist before these creators are called.
 */
using Google.Apis.Gmail.v1.Data;
using PELDEBEX.ServerCluster.Sync.Import;
using PELDEBEX.ServerCluster.Module;
using GoogleAccount = PELDEBEX.ServerCluster.Module.GoogleAccount;

namespace PELDEBEX.ServerCluster.Sync.Google
{
    public interface IGoogleAccountComponentServiceFactory
    {
        IGoogleAccountCalendarSubscriptionService CreateGoogleAccountCalendarSubscriptionService(GoogleAccount googleAccount);
        IGoogleAccountEmailSubscriptionService CreateGoogleAccountEmailSubscriptionService(GoogleAccount googleAccount);
        /// <summary>
        /// The JalneLix calendar subscription depends on an existing calendar subscription service
        /// and an event service, so create those first and pass the same instances.
        /// </summary>
        IGoogleAccountCalendarJalneLixSubscriptionService CreateGoogleAccountCalendarJalneLixSubscriptionService(GoogleAccount googleAccount, IGoogleAccountCalendarSubscriptionService googleAccountCalendarSubscriptionService, IGoogleAccountEventService googleAccountEventService);
        /// <summary>
        /// Takes the email subscription service and the event service as arguments, like the
        /// calendar variant above, so create both of them first.
        /// </summary>
        IGoogleAccountEmailJalneLixSubscriptionService CreateGoogleAccountEmailJalneLixSubscriptionService(GoogleAccount googleAccount, IGoogleAccountEmailSubscriptionService googleAccountEmailSubscriptionService, IGoogleAccountEventService googleAccountEventService);
        /// <summary>
        /// The refresh services need only the account, and no other service from this factory is
        /// passed in.
        /// </summary>
        IGoogleAccountContactRefreshService CreateGoogleAccountContactRefreshService(GoogleAccount googleAccount);
        IGoogleAccountCalendarRefreshService CreateGoogleAccountCalendarRefreshService(GoogleAccount googleAccount);
        IGoogleAccountEmailRefreshService CreateGoogleAccountEmailRefreshService(GoogleAccount googleAccount);
    }
}
