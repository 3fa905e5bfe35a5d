/*
 * Base record for the outcome of the most recent subscription call, storing whether it succeeded,
 * when it ran and any error text. Subclasses add the ids specific to calendar or mail watches.
 */
using System;

namespace PELDEBEX.ServerCluster.Sync.Google
{
    [Serializable]
    public class GoogleSubscriptionInfo
    {
        private bool m_isSuccess;
        /// <summary>
        /// Defaults to DateTime.MinValue until a caller sets it.
        /// </summary>
        private DateTime m_lastCallDateTime;
        private string m_errorMessage;

        public bool IsSuccess { get => this.m_isSuccess; set => this.m_isSuccess = value; }
        public DateTime LastCallDateTime { get => this.m_lastCallDateTime; set => this.m_lastCallDateTime = value; }
        public string ErrorMessage { get => this.m_errorMessage; set => this.m_errorMessage = value; }
    }
}
