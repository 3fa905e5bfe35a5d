/*
 * Creates per-account Google sync components. Each one is a new object that wraps one
 * GoogleAccount together with shared services received once in the constructor. The factory keeps
 * no per-account state, so repeated calls for the same account yield separate instances.
 * Subscription and refresh components are built from the account alone. The two JalneLix
 * subscription components also take a subscription component and an account event service from the
 * caller, so the matching subscription component has to be created first.
 */
using PELDEBEX.ServerCluster.Module;

namespace PELDEBEX.ServerCluster.Sync.Google
{
	public class GoogleAccountComponentServiceFactory : IGoogleAccountComponentServiceFactory
	{

		private Integration.ISyncPersistentService syncPersistentService;

		private IGoogleSubscriptionService googleSubscriptionService;

		private IGoogleJalneLixSubscriptionService googleJalneLixSubscriptionService;

		private IGoogleContactSyncService googleContactSyncService;

		private IGoogleCalendarSyncService googleCalendarSyncService;

		private IGoogleEmailSyncService googleEmailSyncService;

		private IGoogleSyncTempFolderService googleSyncTempFolderService;

		private Integration.ISyncAccountEventService syncAccountEventService;

		private IGoogleJalneLixInfoService googleJalneLixInfoService;

		/// <summary>
		/// Holds the shared services for the factory's lifetime and hands them unchanged to every
		/// component built, so all accounts share the same service instances.
		/// </summary>
		public GoogleAccountComponentServiceFactory
        (
            Integration.ISyncPersistentService syncPersistentService,
            IGoogleSubscriptionService googleSubscriptionService,
            IGoogleJalneLixSubscriptionService googleJalneLixSubscriptionService,
            IGoogleContactSyncService googleContactSyncService,
            IGoogleCalendarSyncService googleCalendarSyncService,
            IGoogleEmailSyncService googleEmailSyncService,
            IGoogleSyncTempFolderService googleSyncTempFolderService,
            Integration.ISyncAccountEventService syncAccountEventService,
            IGoogleJalneLixInfoService googleJalneLixInfoService
        )
		{
			this.syncPersistentService = syncPersistentService;
			this.googleSubscriptionService = googleSubscriptionService;
			this.googleJalneLixSubscriptionService = googleJalneLixSubscriptionService;
			this.googleContactSyncService = googleContactSyncService;
			this.googleCalendarSyncService = googleCalendarSyncService;
			this.googleEmailSyncService = googleEmailSyncService;
			this.googleSyncTempFolderService = googleSyncTempFolderService;
			this.syncAccountEventService = syncAccountEventService;
			this.googleJalneLixInfoService = googleJalneLixInfoService;
		}

		public IGoogleAccountCalendarSubscriptionService CreateGoogleAccountCalendarSubscriptionService
        (
            GoogleAccount googleAccount
        )
		{
            // The calendar subscription component receives the subscription, persistence and
            // account event services, but not the JalneLix info service that the email variant
            // below also gets.
            return new GoogleAccountCalendarSubscriptionService(googleAccount, this.googleSubscriptionService, this.syncPersistentService, this.syncAccountEventService);
		}

		public IGoogleAccountEmailSubscriptionService CreateGoogleAccountEmailSubscriptionService
        (
            GoogleAccount googleAccount
        )
		{
            return new GoogleAccountEmailSubscriptionService(googleAccount, this.googleSubscriptionService, this.syncPersistentService, this.syncAccountEventService, this.googleJalneLixInfoService);
		}

		public IGoogleAccountCalendarJalneLixSubscriptionService CreateGoogleAccountCalendarJalneLixSubscriptionService
        (
            GoogleAccount googleAccount, 
            IGoogleAccountCalendarSubscriptionService googleAccountCalendarSubscriptionService, 
            IGoogleAccountEventService googleAccountEventService
        )
		{
            // Wraps the caller's calendar subscription component rather than creating one. The
            // caller keeps that same instance and can pass the shared account event service to
            // other components too, as GoogleAccountSyncServiceFactory.CreateSyncService does.
            return new GoogleAccountCalendarJalneLixSubscriptionService(googleAccount, this.googleJalneLixSubscriptionService, googleAccountCalendarSubscriptionService, googleAccountEventService);
		}

		public IGoogleAccountEmailJalneLixSubscriptionService CreateGoogleAccountEmailJalneLixSubscriptionService
        (
            GoogleAccount googleAccount, 
            IGoogleAccountEmailSubscriptionService googleAccountEmailSubscriptionService, 
            IGoogleAccountEventService googleAccountEventService
        )
		{
			// Same pattern as the calendar variant: the email subscription component and the event
			// service come from the caller, and only the JalneLix subscription service comes from
			// this factory.
			return new GoogleAccountEmailJalneLixSubscriptionService(googleAccount, this.googleJalneLixSubscriptionService, googleAccountEmailSubscriptionService, googleAccountEventService);
		}

		public IGoogleAccountContactRefreshService CreateGoogleAccountContactRefreshService
        (
            GoogleAccount googleAccount
        )
		{
            // Contact refresh needs only the account and the contact sync service.
            return new GoogleAccountContactRefreshService(googleAccount, this.googleContactSyncService);
		}

		public IGoogleAccountCalendarRefreshService CreateGoogleAccountCalendarRefreshService
        (
            GoogleAccount googleAccount
        )
		{
            return new GoogleAccountCalendarRefreshService(googleAccount, this.googleCalendarSyncService);
		}

		public IGoogleAccountEmailRefreshService CreateGoogleAccountEmailRefreshService
        (
            GoogleAccount googleAccount
        )
		{
            // Unlike the contact and calendar refresh components, the email one also receives the
            // temp folder service.
            return new GoogleAccountEmailRefreshService(googleAccount, this.googleEmailSyncService, this.googleSyncTempFolderService);
		}
	}
}
