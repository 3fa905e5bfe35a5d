/*
 * Serializable holder for a string-to-string dictionary keyed by calendar id, exposed through a
 * read-only property.
 */
namespace PELDEBEX.ServerCluster.Sync.Google
{
   using System;
   using System.Collections.Generic;

   [Serializable]
   public class GoogleCalendarSyncHeaderInfo
   {
      private readonly IDictionary<string, string> m_nextSyncTokenByCalendarIdDictionary;

      #region Properties

      public IDictionary<string, string> NextSyncTokenByCalendarIdDictionary
      {
         get { return m_nextSyncTokenByCalendarIdDictionary; }
      }

      #endregion

      #region Constructors

      public GoogleCalendarSyncHeaderInfo()
      {
         // The dictionary is created once and has no setter, so callers change its contents rather
         // than replacing it.
         m_nextSyncTokenByCalendarIdDictionary = new Dictionary<string, string>();
      }
      #endregion
   }
}
