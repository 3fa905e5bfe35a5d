/*
 * Recurrence frequencies; the member names are written as they stand as RRULE FREQ values.
 */
#nullable disable
namespace PELDEBEX.Utils.Mail;

public enum FrequencyType
{
  DAILY,
  WEEKLY,
  MONTHLY,
  YEARLY
}
