/*
 * Runs the contact synchronisation for a Google account as an account component, handing each sync
 * run straight to the contact sync service.
 */
using System.Threading;
using System.Threading.Tasks;
using PELDEBEX.ServerCluster.Module;
using PELDEBEX.ServerCluster.Sync.Import;
using PELDEBEX.ServerCluster.Sync.Integration;
using PELDEBEX.Utils.Common;

namespace PELDEBEX.ServerCluster.Sync.Google;

public class GoogleAccountContactRefreshService : DefaultAccountAsyncComponentService, IGoogleAccountContactRefreshService
{
    private readonly GoogleAccount m_googleAccount;
    private readonly IGoogleContactSyncService m_googleContactSyncService;

    /// <summary>
    /// Fixed index of 102, one below the email refresh service's 103.
    /// </summary>
    public override int Index => 102;
    /// <summary>
    /// Automatic sync follows the account's own AutoSync setting, read on each access.
    /// </summary>
    public override bool AutoSync => m_googleAccount.AutoSync;

    public GoogleAccountContactRefreshService(GoogleAccount googleAccount,
        IGoogleContactSyncService googleContactSyncService) :
        base(googleAccount)
    {
        m_googleAccount = googleAccount;
        m_googleContactSyncService = googleContactSyncService;
    }

    protected override Task Sync(IExtendProgress<AsyncRequestProgress> progress, CancellationToken token)
    {
        return m_googleContactSyncService.Sync(Account, progress, token);
    }
}
