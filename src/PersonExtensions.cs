/*
 * Extracts the fields that contact sync needs from a People API person. Where an entry is marked
 * primary it is chosen, otherwise the first entry is used. The id, email addresses, update time
 * and deletion flag are then packed into a contact header.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Linq;
using Google.Apis.PeopleService.v1.Data;
using PELDEBEX.Utils.Common;

namespace PELDEBEX.ServerCluster.Sync.Google
{
    public static class PersonExtensions
    {
        public static Name GetMainName(this Person person)
        {
            // Falls back to the first name, then to an empty Name, so callers never get null.
            var primaryName = person.Names?.FirstOrDefault(e => e.Metadata?.Primary == true);
            if (primaryName == null)
            {
                if (person.Names?.Any() == true)
                    return person.Names.First();
                return new Name();
            }
            return primaryName;
        }

        public static DateTime GetUpdatedTime(this Person person, IDateTime dateTime)
            => (DateTime)(person.Metadata.Sources?.FirstOrDefault()?.UpdateTime ?? dateTime.UtcNow);

        public static IList<string> GetEmailAddresses(this Person person)
            => person.EmailAddresses?.Select(e => e.Value).ToList() ?? new List<string>();

        public static bool GetDeleted(this Person person)
            => person.Metadata.Deleted ?? false;

        public static string GetJobTitle(this Person person)
        {
            var organization =
                person.Organizations?.FirstOrDefault(e => e.Metadata.IsPrimary() && !string.IsNullOrWhiteSpace(e.Title)) ??
                person.Organizations?.FirstOrDefault(e => !string.IsNullOrWhiteSpace(e.Title));
            return organization?.Title;
        }

        public static DateTime GetBirthday(this Person person)
        {
            var date = person.Birthdays?.FirstOrDefault()?.Date;
            // Birthdays missing a year, month or day, such as those saved without a year, yield
            // DateTime.MinValue.
            if (date?.Year == null || date.Month == null || date.Day == null)
                return DateTime.MinValue;
            var result = new DateTime(date.Year.Value, date.Month.Value, date.Day.Value);
            // Dates no later than the SQL Server datetime minimum also become DateTime.MinValue.
            return result > SqlDateTime.MinValue.Value ? result : DateTime.MinValue;
        }

        public static string GetHomePage(this Person person)
        {
            var url = person.Urls?.FirstOrDefault(e => e.Type.EqualsInvariant("homePage"));
            return url?.Value;
        }

        public static string GetComment(this Person person)
            => person.Biographies?.FirstOrDefault()?.Value;

        public static bool HasPhoto(this Person person)
            => person.Photos?.Any(e => e.Default__ != true && e.Metadata.Primary == true) == true;

        public static GoogleContactHeader ToGoogleContactHeader(this Person person, IDateTime dateTime)
        {
            return new GoogleContactHeader
            {
                Id = person.ResourceName,
                EmailAddresses = person.GetEmailAddresses(),
                Timestamp = person.GetUpdatedTime(dateTime),
                IsRemoved = person.GetDeleted()
            };
        }
    }
}
