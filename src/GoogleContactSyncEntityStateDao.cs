using PELDEBEX.ServerCluster.Object;

// ReSharper disable CheckNamespace
namespace PELDEBEX.ServerCluster.Sync.Google
// ReSharper restore CheckNamespace
{
    /// <summary>
    /// The <see cref="GoogleContactSyncEntityStateDao"/> class.
    /// </summary>
    public class GoogleContactSyncEntityStateDao : ObjectDao<GoogleContactSyncEntityState>, IGoogleContactSyncEntityStateDao
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="GoogleContactSyncEntityStateDao"/> class.
        /// </summary>
        public GoogleContactSyncEntityStateDao()
        {
            // Can't touch this
        }

        #endregion
    }
}
