using System;

// ReSharper disable CheckNamespace
namespace PELDEBEX.ServerCluster.Sync.Google
// ReSharper restore CheckNamespace
{
    /// <summary>
    /// The <see cref="GoogleContactSyncHeaderInfo"/> class.
    /// </summary>
    [Serializable]
    public class GoogleContactSyncHeaderInfo
    {
        #region Properties

        /// <summary>
        /// Gets or sets the <see cref="string"/>  next sync token.
        /// </summary>
        public string NextSyncToken { get; set; }

        #endregion
    }
}
