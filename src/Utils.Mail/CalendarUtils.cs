/*
 * Parses RRULE text into a RecurrencePattern and writes one back, and holds two case-insensitive
 * time zone maps built once from TimeZoneConverter's tables. A round trip keeps the rule's meaning
 * but not its text: key order becomes fixed, INTERVAL=1 is dropped, and a BYSETPOS ordinal comes
 * back as a BYDAY prefix.
 */
#nullable disable
using System.Globalization;
using TimeZoneConverter;

namespace PELDEBEX.Utils.Mail;

/// <summary>
/// RRULE text to and from a recurrence pattern, and the Olson (IANA) / Windows time zone maps.
/// </summary>
public static class CalendarUtils
{
  /// <summary>
  /// Index i is the code of the DayOfWeek flag 1 &lt;&lt; i, so MO is 1 and SU is 64.
  /// </summary>
  private static readonly string[] DayCodes = { "MO", "TU", "WE", "TH", "FR", "SA", "SU" };

  /// <summary>Olson id to Windows id.</summary>
  public static readonly IDictionary<string, string> OlsonToWindows = TZConvert.KnownIanaTimeZoneNames
    .Select(i => (i, w: TZConvert.TryIanaToWindows(i, out var w) ? w : null)).Where(p => p.w != null)
    .ToDictionary(p => p.i, p => p.w, StringComparer.OrdinalIgnoreCase);

  /// <summary>Windows id to its Olson ids, the zone's main Olson id first.</summary>
  public static readonly IDictionary<string, IList<string>> WindowsToOlson = TZConvert.KnownWindowsTimeZoneIds
    .ToDictionary(w => w, w => (IList<string>)new[] { TZConvert.WindowsToIana(w) }
      .Concat(OlsonToWindows.Where(p => p.Value == w).Select(p => p.Key)).Distinct().ToList(), StringComparer.OrdinalIgnoreCase);

  /// <summary>Reads "RRULE:FREQ=..;INTERVAL=..;BYDAY=..;UNTIL=..;COUNT=..;BYMONTHDAY=..;BYMONTH=..;BYSETPOS=..".</summary>
  public static RecurrencePattern DeserializeRecurrencePattern(string rrule)
  {
    var pattern = new RecurrencePattern();
    var text = rrule.StartsWith("RRULE:", StringComparison.OrdinalIgnoreCase) ? rrule.Substring(6) : rrule;
    // Set by BYSETPOS or by a BYDAY prefix; whichever comes later in the text wins.
    var ordinal = 0;
    foreach (var part in text.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
    {
      // A part with no '=' throws IndexOutOfRangeException at pair[1].
      var pair = part.Split('=');
      var value = pair[1].Trim();
      switch (pair[0].Trim().ToUpperInvariant())
      {
        // Case is ignored; a frequency with no enum member, such as HOURLY, throws.
        case "FREQ": pattern.FrequencyType = (FrequencyType)Enum.Parse(typeof(FrequencyType), value, true); break;
        case "INTERVAL": pattern.Interval = int.Parse(value); break;
        case "COUNT": pattern.Count = int.Parse(value); pattern.Range = RecurrenceRange.EndAfterNOccurences; break;
        case "UNTIL":
          // A trailing Z is cut and the time is read as UTC; the date-only form gives midnight
          // UTC.
          pattern.EndTime = DateTime.ParseExact(value.TrimEnd('Z', 'z'), new[] { "yyyyMMdd'T'HHmmss", "yyyyMMdd" },
            CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
          pattern.Range = RecurrenceRange.EndByDate;
          break;
        case "BYMONTHDAY": pattern.DayOfMonth = int.Parse(value); break;
        case "BYMONTH": pattern.MonthOfYear = int.Parse(value); break;
        case "BYSETPOS": ordinal = int.Parse(value); break;
        case "BYDAY":
          foreach (var day in value.Split(','))
          {
            // The last two characters are the code and any rest is the ordinal: -1FR gives FR and
            // -1, and 2TU gives TU and 2.
            var code = day.Substring(day.Length - 2).ToUpperInvariant();
            if (day.Length > 2) ordinal = int.Parse(day.Substring(0, day.Length - 2));
            // Bits are ORed, so MO,WE,FR gives 1 + 4 + 16 = 21.
            pattern.DayOfWeek |= (DayOfWeek)(1 << Array.IndexOf(DayCodes, code));
          }
          break;
      }
    }
    // Any negative ordinal becomes Last, 1 to 4 map straight onto First to Fourth, and 5 or more
    // is held at Fourth.
    if (ordinal != 0) pattern.WeekOfMonth = ordinal < 0 ? WeekOfMonth.Last : (WeekOfMonth)Math.Min(ordinal, (int)WeekOfMonth.Fourth);
    return pattern;
  }

  /// <summary>Writes the pattern as "RRULE:...", the form Google takes.</summary>
  public static string SerializeRecurrencePattern(RecurrencePattern pattern)
  {
    var parts = new List<string> { "FREQ=" + pattern.FrequencyType };
    if (pattern.Interval > 1) parts.Add("INTERVAL=" + pattern.Interval);
    // ToUniversalTime treats an Unspecified kind as local time; a UTC value from
    // DeserializeRecurrencePattern stays as it is.
    if (pattern.Range == RecurrenceRange.EndByDate && pattern.EndTime != DateTime.MinValue)
      parts.Add("UNTIL=" + pattern.EndTime.ToUniversalTime().ToString("yyyyMMdd'T'HHmmss'Z'", CultureInfo.InvariantCulture));
    if (pattern.Range == RecurrenceRange.EndAfterNOccurences && pattern.Count > 0) parts.Add("COUNT=" + pattern.Count);
    if (pattern.DayOfWeek != DayOfWeek.None)
    {
      // One prefix goes on every day: Second with Tuesday gives 2TU, and Last with Friday gives
      // -1FR.
      var prefix = pattern.WeekOfMonth == WeekOfMonth.None ? "" : pattern.WeekOfMonth == WeekOfMonth.Last ? "-1" : ((int)pattern.WeekOfMonth).ToString();
      parts.Add("BYDAY=" + string.Join(",", DayCodes.Where((c, i) => ((int)pattern.DayOfWeek & (1 << i)) != 0).Select(c => prefix + c)));
    }
    if (pattern.DayOfMonth > 0) parts.Add("BYMONTHDAY=" + pattern.DayOfMonth);
    if (pattern.MonthOfYear > 0) parts.Add("BYMONTH=" + pattern.MonthOfYear);
    return "RRULE:" + string.Join(";", parts);
  }
}
