/*
 * Keeps Gmail change notifications for one account in step with its configured sync folders.
 * Subscribe compares the folder label ids with the given subscription info. It calls Google only
 * when the ids differ or the subscription has expired, and then saves the new info under a key
 * built from the email address. OnAccountChanged deletes the saved data and unsubscribes using the
 * old refresh token, but only when the last recorded subscription succeeded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using PELDEBEX.ServerCluster.Module;
using PELDEBEX.ServerCluster.Sync.Integration;
using PELDEBEX.Utils.Common;

namespace PELDEBEX.ServerCluster.Sync.Google;

public class GoogleAccountEmailSubscriptionService : GoogleAccountSubscriptionBaseService<GoogleEmailSubscriptionInfo>, IGoogleAccountEmailSubscriptionService, PELDEBEX.ServerCluster.Sync.Import.IDefaultAccountComponentService
{
	private IGoogleSubscriptionService _googleSubscriptionService;

	private IGoogleJalneLixInfoService _googleJalneLixInfoService;

	public override string Name => Consts.GoogleAccountEmailSubscriptionServiceName;

	public GoogleAccountEmailSubscriptionService(GoogleAccount googleAccount, IGoogleSubscriptionService googleSubscriptionService, ISyncPersistentService syncPersistentService, ISyncAccountEventService syncAccountEventService, IGoogleJalneLixInfoService googleJalneLixInfoService)
		: base(googleAccount, syncPersistentService, syncAccountEventService)
	{
		_googleSubscriptionService = googleSubscriptionService;
		_googleJalneLixInfoService = googleJalneLixInfoService;
	}

	protected override async Task<GoogleEmailSubscriptionInfo> Subscribe(GoogleEmailSubscriptionInfo subscriptionInfo)
	{
		IList<string> labelIds = m_googleAccount.Config.EmailSyncFolders.Select((GoogleFolder m) => m.Id).ToList();
		if (!ShouldSubscribe(labelIds, subscriptionInfo))
		{
			// Nothing changed and the subscription is still valid, so the given info becomes the
			// current info without a call to Google.
			return m_googleSubscriptionInfo = subscriptionInfo;
		}
		try
		{
			Guid id = m_googleAccount.Token.Id;
			string emailAddress = m_googleAccount.EmailAddress;
			string topicName = _googleJalneLixInfoService.TopicName;
			base.m_logger.LogInformation("Subscribing {EmailAddress} email changes...", emailAddress);
			await _googleSubscriptionService.SubscribeEmail(id, topicName, labelIds);
			GoogleEmailSubscriptionInfo googleEmailSubscriptionInfo = new GoogleEmailSubscriptionInfo();
			googleEmailSubscriptionInfo.IsSuccess = true;
			googleEmailSubscriptionInfo.LabelIds = labelIds;
			googleEmailSubscriptionInfo.LastCallDateTime = DateTime.UtcNow;
			// Only a successful result is saved, so a stored record always has IsSuccess set and
			// holds the label ids that were sent.
			await SaveOrUpdateSubscription(googleEmailSubscriptionInfo);
			return googleEmailSubscriptionInfo;
		}
		catch (Exception exception)
		{
			base.m_logger.LogError(exception, "Error occurred during email subscription");
			GoogleEmailSubscriptionInfo googleEmailSubscriptionInfo = new GoogleEmailSubscriptionInfo();
			googleEmailSubscriptionInfo.IsSuccess = false;
			googleEmailSubscriptionInfo.ErrorMessage = exception.Message;
			return googleEmailSubscriptionInfo;
		}
	}

	protected override string GetSubscriptionKey()
	{
		// One key per email address, and OnAccountChanged deletes through this same method, so
		// saving and deleting always hit the same record.
		return "SubscriptionData-Email-" + m_googleAccount.EmailAddress;
	}

	protected override async Task OnAccountChanged(string refreshToken)
	{
		// A null or failed subscription is skipped, so there is nothing to delete and no
		// unsubscribe call is made.
		if (m_googleSubscriptionInfo?.IsSuccess == true)
		{
			// The record is deleted before unsubscribing, so if UnsubscribeEmail throws, the
			// stored data is already gone.
			await m_syncPersistentService.DeletePersistentData(GetSubscriptionKey());
			string emailAddress = m_googleAccount.EmailAddress;
			base.m_logger.LogInformation("Unsubscribing {EmailAddress} email changes...", emailAddress);
			await _googleSubscriptionService.UnsubscribeEmail(refreshToken, emailAddress);
		}
	}

	private bool ShouldSubscribe(IList<string> labelIds, GoogleEmailSubscriptionInfo subInfo)
	{
		// For example, configured folders [A, B] against saved [A] count as different and force a
		// new subscription.
		if (!EquatableUtils.EqualTo(labelIds, subInfo?.LabelIds))
		{
			return true;
		}
		return IsExpired(subInfo);
	}
}
