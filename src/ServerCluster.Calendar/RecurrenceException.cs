#nullable disable
namespace PELDEBEX.ServerCluster.Calendar;

/// <summary>An occurrence of a series that was moved or cancelled.</summary>
[Serializable]
public class RecurrenceException
{
}
