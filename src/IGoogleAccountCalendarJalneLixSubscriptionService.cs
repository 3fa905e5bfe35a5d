/*
 * Declares a calendar subscription component on the default account contract that raises
 * parameterless reconnect and connect-error events.
 */
using System;
using PELDEBEX.ServerCluster.Sync.Import;

namespace PELDEBEX.ServerCluster.Sync.Google
{
	public interface IGoogleAccountCalendarJalneLixSubscriptionService : IDefaultAccountComponentService
	{
		event Action ReconnectEvent;
		event Action ConnectErrorEvent;
	}
}
