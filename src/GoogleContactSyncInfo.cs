using System;
using PELDEBEX.ServerCluster.Sync.Import;
using PELDEBEX.ServerCluster.Sync.Integration;

// ReSharper disable CheckNamespace
namespace PELDEBEX.ServerCluster.Sync.Google
// ReSharper restore CheckNamespace
{
    /// <summary>
    /// The <see cref="GoogleContactSyncInfo"/> class.
    /// </summary>
    [Serializable]
    // ReSharper disable once RedundantExtendsListEntry
    public class GoogleContactSyncInfo : DefaultSyncInfo<JalneLixContactSyncHeaderInfo, GoogleContactSyncHeaderInfo>
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="GoogleContactSyncInfo"/> class.
        /// </summary>
        public GoogleContactSyncInfo()
        {
            // Create the header infos
            JalneLixSyncHeaderInfo = new JalneLixContactSyncHeaderInfo();
            // Both header infos start non-null so that the first sync run can read and raise the
            // watermark or token without null checks.
            ExternalSyncHeaderInfo = new GoogleContactSyncHeaderInfo();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the account version, the <see cref="int"/>.
        /// </summary>
        public Int32 AccountVersion { get; set; }

        #endregion
    }
}
