/*
 * Serializable wrapper that pairs a Google Calendar API Event with a calendar id, a Guid
 * recurrence id and a time zone info id string.
 */
namespace PELDEBEX.ServerCluster.Sync.Google
{
   using System;
   using global::Google.Apis.Calendar.v3.Data;

   [Serializable]
   public class GoogleEvent
   {
      private string m_calendarId;
      private Guid m_recurrenceId;
      private string m_timeZoneInfoId;
      private Event m_event;

      #region Properties

      public string CalendarId
      {
         get { return m_calendarId; }
         set { m_calendarId = value; }
      }
      public Guid RecurrenceId
      {
         get { return m_recurrenceId; }
         set { m_recurrenceId = value; }
      }
      public string TimeZoneInfoId
      {
         get { return m_timeZoneInfoId; }
         set { m_timeZoneInfoId = value; }
      }
      public Event Event
      {
         get { return m_event; }
         set { m_event = value; }
      }
      #endregion

      #region Constructors

      public GoogleEvent()
      {
         // The constructor creates an empty Event, so Event is non-null on a new instance, though
         // the setter can still assign null.
         m_event = new Event();
      }

      #endregion
   }
}
