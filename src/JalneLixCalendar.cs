/*
 * Serializable pairing of a CalendarLong with a GoogleEventId stored as the recurring Google event
 * id.
 */
namespace PELDEBEX.ServerCluster.Sync.Google
{
   using System;

   using PELDEBEX.ServerCluster.Calendar;

   [Serializable]
   public class JalneLixCalendar
   {
      private CalendarLong m_calendarLong;
      private GoogleEventId m_googleRecurringEventId;

      #region Properties

      public CalendarLong CalendarLong
      {
         get { return m_calendarLong; }
         set { m_calendarLong = value; }
      }
      public GoogleEventId GoogleRecurringEventId
      {
         get { return m_googleRecurringEventId; }
         set { m_googleRecurringEventId = value; }
      }
      #endregion

      #region Constructors

      public JalneLixCalendar()
      {
         // Only CalendarLong is created here; GoogleRecurringEventId stays null until it is
         // assigned.
         m_calendarLong = new CalendarLong();
      }
      #endregion
   }
}
