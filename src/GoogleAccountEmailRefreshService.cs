/*
 * Runs the email synchronisation for a Google account as an account component. It requires the
 * email subscription component to run first and clears the account's temporary sync folder after
 * each sync finishes.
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

public class GoogleAccountEmailRefreshService : DefaultAccountAsyncComponentService, IGoogleAccountEmailRefreshService
{
    private static readonly ILogger s_logger = AppLogger.CreateLogger(MethodBase.GetCurrentMethod()?.DeclaringType);
    private readonly GoogleAccount m_googleAccount;
    private readonly IGoogleEmailSyncService m_googleEmailSyncService;
    private readonly IGoogleSyncTempFolderService m_googleSyncTempFolderService;

    /// <summary>
    /// Index 103, one above the contact refresh service's 102.
    /// </summary>
    public override int Index => 103;
    public override bool AutoSync => m_googleAccount.AutoSync;

    public GoogleAccountEmailRefreshService(GoogleAccount googleAccount, IGoogleEmailSyncService googleEmailSyncService,
        IGoogleSyncTempFolderService googleSyncTempFolderService) :
        base(googleAccount)
    {
        m_googleAccount = googleAccount;
        m_googleEmailSyncService = googleEmailSyncService;
        m_googleSyncTempFolderService = googleSyncTempFolderService;

        // Both values are read once here, so later changes to the account's AutoSync or check
        // interval do not alter this prerequisite entry; a CheckIntervalBySeconds of 300, for
        // example, gives a five-minute TimeSpan.
        bool autoSync = m_googleAccount.AutoSync;
        TimeSpan interval = TimeSpan.FromSeconds(m_googleAccount.CheckIntervalBySeconds);

        // Declares the email subscription component, keyed by its name, as a prerequisite of this
        // sync.
        PreSyncComponents = new Dictionary<string, (bool, TimeSpan)>
        {
            { Consts.GoogleAccountEmailSubscriptionServiceName , (autoSync, interval) }
        };
    }

    protected override Task Sync(IExtendProgress<AsyncRequestProgress> progress, CancellationToken token)
    {
        return m_googleEmailSyncService.Sync(Account, progress, token);
    }

    protected override Task OnSynced(AsyncComponentFinishEventArgs asyncComponentFinishEventArgs)
    {
        try
        {
            // Temporary files are kept per account email; a failure to delete them is logged and
            // does not fail the completed sync.
            Disk.DeleteAllFiles(m_googleSyncTempFolderService.GetTempFolderPath(((GoogleAccount)Account).EmailAddress), true);
        }
        catch (Exception e)
        {
            s_logger.LogError(e, "GoogleAccountEmailRefreshService.OnSynced, delete files error");
        }

        return Task.CompletedTask;
    }
}
