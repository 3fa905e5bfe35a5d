/*
 * Declares the storage operations for GoogleCalendar records. Records are looked up by Guid, or by
 * an email address together with a Google event id. Records can also be listed, and their last
 * update time read, for one address.
 */
using System;
using System.Collections.Generic;

namespace PELDEBEX.ServerCluster.Sync.Google
{
    public interface IGoogleCalendarDao
    {
        GoogleCalendar Load(Guid id);

        GoogleCalendar Load(string emailAddress, string googleEventId);

        GoogleCalendar Get(Guid id);

        GoogleCalendar Save(GoogleCalendar googleCalendar);

        GoogleCalendar Update(GoogleCalendar googleCalendar);

        IList<GoogleCalendar> LoadAll(string emailAddress);

        DateTime LoadLastUpdateTime(string emailAddress);


        GoogleCalendar SaveOrUpdate(GoogleCalendar googleCalendar);
    }
}
