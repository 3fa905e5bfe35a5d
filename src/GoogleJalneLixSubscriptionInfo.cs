/*
 * Holds a SignalR client hub connection in a settable property; nothing here opens, starts or
 * disposes it.
 */
using Microsoft.AspNetCore.SignalR.Client;

namespace PELDEBEX.ServerCluster.Sync.Google
{
    public class GoogleJalneLixSubscriptionInfo
    {
        private HubConnection m_hubConnection;

        public HubConnection HubConnection { get => this.m_hubConnection; set => this.m_hubConnection = value; }
    }
}
