/*
 * Persists GoogleCalendarSyncEntityState records using behavior inherited from ObjectDao, exposed
 * through IGoogleCalendarSyncEntityStateDao.
 */
namespace PELDEBEX.ServerCluster.Sync.Google
{
   using PELDEBEX.ServerCluster.Object;

   public class GoogleCalendarSyncEntityStateDao : ObjectDao<GoogleCalendarSyncEntityState>, IGoogleCalendarSyncEntityStateDao
   {
      #region Constructors

      public GoogleCalendarSyncEntityStateDao()
      {
      }

      #endregion
   }
}
