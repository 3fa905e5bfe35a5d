/*
 * Adapts a GoogleCalendar to the Google sync entity contract, reading its id, modification time
 * and title from the wrapped item while the sync time and deletion flag are stored here.
 */
using System;
using PELDEBEX.ServerCluster.Calendar;
using PELDEBEX.ServerCluster.Common;

namespace PELDEBEX.ServerCluster.Sync.Google
{
    public class GoogleCalendarItem : IGoogleSyncEntity
    {
        public GoogleCalendar Item { get; private set; }

        public GoogleCalendarItem(GoogleCalendar item)
        {
            Item = item;
        }

        public object GoogleItem => Item;

        public string Id => Item.GoogleId;

        public DateTime LastModified => Item.Modified;

        public DateTime LastSync { get; set; }

        public bool IsDeleted { get; set; }

        public string DisplayTitle => Item.CalendarLong.Calendar.Subject;
    }
}
