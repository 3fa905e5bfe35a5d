/*
 * Marker type over IDefaultAccountComponentService for calendar subscription; declares no members.
 */
using PELDEBEX.ServerCluster.Sync.Import;

namespace PELDEBEX.ServerCluster.Sync.Google;

public interface IGoogleAccountCalendarSubscriptionService : IDefaultAccountComponentService
{
}
