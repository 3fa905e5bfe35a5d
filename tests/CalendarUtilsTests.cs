/*
 * Checks that CalendarUtils reads an RRULE string into its recurrence pattern fields and writes a
 * pattern back to the same string.
 */
using PELDEBEX.Utils.Mail;
using DayOfWeek = PELDEBEX.Utils.Mail.DayOfWeek;

namespace PELDEBEX.ServerCluster.Sync.Google.Tests;

public class CalendarUtilsTests
{
  [Fact]
  public void RruleIsReadIntoItsParts()
  {
    // BYDAY=MO,WE becomes one combined flags value, and an UNTIL ending in Z gives a UTC EndTime
    // with the EndByDate range.
    var weekly = CalendarUtils.DeserializeRecurrencePattern("RRULE:FREQ=WEEKLY;INTERVAL=2;BYDAY=MO,WE;UNTIL=20300510T100000Z");
    Assert.Equal((FrequencyType.WEEKLY, 2, DayOfWeek.Monday | DayOfWeek.Wednesday, RecurrenceRange.EndByDate),
      (weekly.FrequencyType, weekly.Interval, weekly.DayOfWeek, weekly.Range));
    Assert.Equal(new DateTime(2030, 5, 10, 10, 0, 0, DateTimeKind.Utc), weekly.EndTime);
    Assert.Equal(DateTimeKind.Utc, weekly.EndTime.Kind);

    // -1FR gives WeekOfMonth.Last with Friday. With COUNT the range ends after N occurrences, and
    // EndTime stays DateTime.MinValue.
    var lastFriday = CalendarUtils.DeserializeRecurrencePattern("RRULE:FREQ=MONTHLY;BYDAY=-1FR;COUNT=5");
    Assert.Equal((WeekOfMonth.Last, DayOfWeek.Friday, 5, RecurrenceRange.EndAfterNOccurences, DateTime.MinValue),
      (lastFriday.WeekOfMonth, lastFriday.DayOfWeek, lastFriday.Count, lastFriday.Range, lastFriday.EndTime));

    // An UNTIL that is only a date gives midnight of that day.
    var allDayUntil = CalendarUtils.DeserializeRecurrencePattern("RRULE:FREQ=DAILY;UNTIL=20300510");
    Assert.Equal(new DateTime(2030, 5, 10), allDayUntil.EndTime);
  }

  [Theory]
  [InlineData("RRULE:FREQ=MONTHLY;COUNT=5;BYDAY=2TU")]
  [InlineData("RRULE:FREQ=YEARLY;BYMONTHDAY=29;BYMONTH=2")]
  [InlineData("RRULE:FREQ=DAILY")]
  public void RruleIsWrittenBackUnchanged(string rrule)
  {
    // Exact string equality, so this passes only if the writer emits the parts in the order each
    // input has them and adds none that are absent.
    Assert.Equal(rrule, CalendarUtils.SerializeRecurrencePattern(CalendarUtils.DeserializeRecurrencePattern(rrule)));
  }
}
