/*
 * Maintains a hub connection for a Google account's email change notifications and turns them into
 * email sync events. Each Run asks the subscription service to reconnect, using a single
 * GoogleJalneLixSubscriptionInfo held for the component's lifetime and registering OnIds as the
 * handler for the Gmail key. A successful reconnect raises ReconnectEvent, and any exception
 * raises ConnectErrorEvent. Dispose stops the connection stored in that info object, if one was
 * created.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using PELDEBEX.ServerCluster.Module;
using PELDEBEX.ServerCluster.Sync.Import;
using PELDEBEX.ServerCluster.Sync.Integration;
using PELDEBEX.Utils.Common;

namespace PELDEBEX.ServerCluster.Sync.Google;

public class GoogleAccountEmailJalneLixSubscriptionService
(
    GoogleAccount googleAccount,
    IGoogleJalneLixSubscriptionService googleJalneLixSubscriptionService,
    IGoogleAccountEmailSubscriptionService googleAccountEmailSubscriptionService,
    IGoogleAccountEventService googleAccountEventService) :
    IGoogleAccountEmailJalneLixSubscriptionService
{
    private readonly GoogleAccount m_googleAccount = googleAccount;
    private readonly IGoogleJalneLixSubscriptionService m_googleJalneLixSubscriptionService = googleJalneLixSubscriptionService;
    private readonly IGoogleAccountEmailSubscriptionService m_googleAccountEmailSubscriptionService = googleAccountEmailSubscriptionService;
    private readonly IGoogleAccountEventService m_googleAccountEventService = googleAccountEventService;
    /// <summary>
    /// Shared across all Run calls and Dispose, so connection state survives between runs.
    /// </summary>
    private readonly GoogleJalneLixSubscriptionInfo m_googleJalneLixSubscriptionInfo = new GoogleJalneLixSubscriptionInfo();
    private static readonly ILogger s_logger = AppLogger.CreateLogger(MethodInfo.GetCurrentMethod()?.DeclaringType);

    public string Name { get; } = Consts.GoogleAccountEmailJalneLixModificationServiceName;
    /// <summary>
    /// Placed one index after the email subscription service so it is ordered right behind it.
    /// </summary>
    public int Index => m_googleAccountEmailSubscriptionService.Index + 1;
    public bool AutoSync => true;
    /// <summary>
    /// Fixed 10-second interval, unlike the email refresh service, whose interval comes from the
    /// account.
    /// </summary>
    public TimeSpan Interval { get; } = TimeSpan.FromSeconds(10);

    public Task Initialize()
    {
        return Task.CompletedTask;
    }

    public async Task Run(IExtendProgress<AsyncRequestProgress> progress, CancellationToken token)
    {
        try
        {
            bool result = await m_googleJalneLixSubscriptionService.ReConnect(
                m_googleJalneLixSubscriptionInfo,
                m_googleAccount.EmailAddress, new Dictionary<string, Action<ISet<string>>>
                {
                    //对 jalnelix 的变化的处理
                    { Consts.GmailJalneLixSubscriptionKey, OnIds }
                });

            // ReconnectEvent fires only when ReConnect reports true; a false result raises neither
            // event.
            if (result)
            {
                ReconnectEvent?.Invoke();
            }
        }
        catch (Exception e)
        {
            s_logger.LogError(e, "GoogleAccountEmailJalneLixModificationService.Run, error");

            // Exceptions are not rethrown, so a failed attempt is reported only through the log
            // and ConnectErrorEvent.
            ConnectErrorEvent?.Invoke();
        }
    }

    public async Task Dispose()
    {
        if (m_googleJalneLixSubscriptionInfo.HubConnection is not null)
        {
            try
            {
                await m_googleJalneLixSubscriptionInfo.HubConnection.StopAsync();
            }
            catch (Exception e)
            {
                s_logger.LogError(e, "GoogleAccountEmailJalneLixModificationService.Dispose, error");
            }
        }
    }

    public event Action? ReconnectEvent;
    public event Action? ConnectErrorEvent;

    private void OnIds(ISet<string> ids)
    {
        // Only a notification whose id set includes the Gmail sync task id starts an email sync;
        // other ids are ignored.
        if (!ids.Contains(Consts.GmailSyncTask))
            return;

        try
        {
            m_googleAccountEventService.TriggerEmailSyncEvent();
        }
        catch (Exception e)
        {
            // Errors from the event trigger are logged and swallowed so they do not escape from
            // the notification handler.
            s_logger.LogError(e, "GoogleAccountEmailJalneLixModificationService.OnIds, error");
        }
    }
}
