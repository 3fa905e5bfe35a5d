/*
 * Wraps a calendar record for Google sync, taking its title and identifier from the attached
 * CalendarLong when one is present.
 */
using System;
using PELDEBEX.ServerCluster.Calendar;
using PELDEBEX.ServerCluster.Common;

namespace PELDEBEX.ServerCluster.Sync.Google
{
    public class CalendarSyncItem : GoogleSyncEntity
    {
        public CalendarLong CalendarLong { get; set; }

        public override string DisplayTitle
        {
            get
            {
                return CalendarLong.Calendar.Subject;
            }
        }
        
        Guid _Id;
        public Guid Id
        {
            get 
            {
                // When CalendarLong is set, its calendar Id wins and any value given to the setter
                // is ignored.
                if (CalendarLong != null)
                    return CalendarLong.Calendar.Id;
                else
                    return _Id;
            }
            set 
            {
                _Id = value;
            }
        }
        
    }
}
