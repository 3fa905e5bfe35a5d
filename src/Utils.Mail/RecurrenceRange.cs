/*
 * How a recurrence ends: never, at UNTIL, or after COUNT occurrences.
 */
#nullable disable
namespace PELDEBEX.Utils.Mail;

public enum RecurrenceRange
{
  NoEndDate,
  EndByDate,
  EndAfterNOccurences
}
