/*
 * Serializable sync info that combines JalneLixCalendarSyncHeaderInfo and
 * GoogleCalendarSyncHeaderInfo through the DefaultSyncInfo base and adds only an integer
 * AccountVersion.
 */
namespace PELDEBEX.ServerCluster.Sync.Google
{
   using System;

   using PELDEBEX.ServerCluster.Sync.Integration;
   using PELDEBEX.ServerCluster.Sync.Import;

   [Serializable]
   public class GoogleCalendarSyncInfo :
      DefaultSyncInfo<JalneLixCalendarSyncHeaderInfo, GoogleCalendarSyncHeaderInfo>
  {
      #region Private Fields

      /// <summary>
      /// Defaults to 0 until set; nothing in this class changes it.
      /// </summary>
      private int m_accountVersion;

      #endregion

      #region Properties

      public int AccountVersion
      {
         get { return m_accountVersion; }
         set { m_accountVersion = value; }
      }

      #endregion

      #region Constructors

      public GoogleCalendarSyncInfo()
      {
      }

      #endregion
   }
}
