/*
 * Describes a calendar entry for Google sync and yields extra match keys from its appointment id,
 * subject and start date.
 */
using System;
using System.Collections.Generic;
using PELDEBEX.ServerCluster.Common;

namespace PELDEBEX.ServerCluster.Sync.Google
{
    public class GoogleCalendarHeader : GoogleSyncHeader
    {
        public GoogleCalendarHeader()
        {
            // Defaults to the SQL minimum date until a start is assigned.
            StartDate = Constants.SqlMinimumDateTime;
        }

        public string EmailAddress { get; set; }

        public string GlobalAppointmentId { get; set; }

        public string Subject { get; set; }

        public DateTime StartDate { get; set; }

        protected override IList<string> GetAdditionalKeys()
        {
            var keys = new List<string>();

            if (!string.IsNullOrWhiteSpace(GlobalAppointmentId))
                keys.Add(GlobalAppointmentId.Trim());

            if (!string.IsNullOrWhiteSpace(Subject))
                keys.Add($"{Subject.Trim()}{StartDate.Ticks:0}");

            return keys;
        }
    }
}
