#nullable disable
namespace PELDEBEX.Utils.Mail;

/// <summary>The BYDAY ordinal of a monthly or yearly rule (1 to 4, or -1 for Last).</summary>
public enum WeekOfMonth
{
  None,
  First,
  Second,
  Third,
  Fourth,
  Last
}
