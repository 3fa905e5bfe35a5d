/*
 * Email counterpart of the calendar JalneLix subscription contract, with the same reconnect and
 * connect-error events.
 */
using System;
using PELDEBEX.ServerCluster.Sync.Import;

namespace PELDEBEX.ServerCluster.Sync.Google
{
	public interface IGoogleAccountEmailJalneLixSubscriptionService : IDefaultAccountComponentService
	{
		event Action ReconnectEvent;
		event Action ConnectErrorEvent;
	}
}
