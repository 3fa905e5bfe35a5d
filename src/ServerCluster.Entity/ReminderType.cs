namespace PELDEBEX.ServerCluster.Entity;

/// <summary>
/// How an appointment reminds: lower-cased, the names are Google's reminder methods.
/// </summary>
public enum ReminderType
{
  POPUP,
  EMAIL
}
