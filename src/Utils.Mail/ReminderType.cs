/*
 * Reminder kinds, with upper-case member names POPUP and EMAIL.
 */
namespace PELDEBEX.Utils.Mail;

public enum ReminderType
{
  POPUP,
  EMAIL
}
